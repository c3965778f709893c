/*
 * Runs a match for the whole scene. Awake checks the inspector references, sets 60 fps, starts
 * analytics and haptics, and loads the saved user data; Start then opens the title. GoTitle and
 * GoGame only set State and then re-initialise every subsystem in a fixed order; GameUI's hint
 * coroutine later moves ReadyGo to Gaming. Update and LateUpdate forward to the managers, and
 * gameplay managers are skipped while on the title. Collision and win checks call CheckGameOver or
 * CheckStageClear, which hide the HUD, wait, and end in GoResult. GoResult fills the ranking,
 * shows the outcome and reports it to analytics.
 */
using UnityEngine;
using MoreMountains.NiceVibrations;
using Core;
using Core.Data;

/// <summary>
/// ゲーム管理
/// </summary>
public class GameManager : Singleton<GameManager>
{
    //---------------------------------------
    // Inspector files
    //---------------------------------------
    /// <summary>
    /// ゲームステート
    /// </summary>
    [SerializeField]
    public GameState State;
    /// <summary>
    /// カメラ管理
    /// </summary>
    [SerializeField]
    public CameraController cam;
    /// <summary>
    /// プレイヤー管理
    /// </summary>
    [SerializeField]
    public PlayerManager pm;
    /// <summary>
    /// アイテム管理
    /// </summary>
    [SerializeField]
    public ItemManager items;
    /// <summary>
    /// エフェクト管理
    /// </summary>
    [SerializeField]
    public EffectManager effects;
    /// <summary>
    /// フィールド管理
    /// </summary>
    [SerializeField]
    public FieldManager fields;
    /// <summary>
    /// 勝敗処理
    /// </summary>
    [SerializeField]
    public ResultHandler result;
    /// <summary>
    /// ゲームUI処理
    /// </summary>
    [Header("Canvas")]
    [SerializeField]
    public GameUI gameUI;
    /// <summary>
    /// Counters for the current match. Initialize resets them at every state change, and they are
    /// serialized so they can be watched in the inspector.
    /// </summary>
    [Header("OneGame Data")]
    [SerializeField]
    private GamePlayData record;
    /// <summary>
    /// UserDataのインスタンス
    /// </summary>
    private UserDataStore userData = new UserDataStore();

    //---------------------------------------
    // Property
    //---------------------------------------
    public UserDataStore UserData { get { return userData; } }
    /// <summary>
    /// タイトル画面?
    /// </summary>
    public bool IsTitle { get { return State == GameState.Title; } }
    /// <summary>
    /// ゲーム開始前以外の画面？
    /// </summary>
    public bool IsGaming { get { return State != GameState.Title; } }
    /// <summary>
    /// リザルト中？
    /// </summary>
    public bool IsResult { get { return State == GameState.Result; } }
    /// <summary>
    /// レディ中？
    /// </summary>
    public bool IsReadyGo { get { return State == GameState.ReadyGo; } }
    /// <summary>
    /// プレイ記録
    /// </summary>
    public GamePlayData Record { get { return record; } }

    //---------------------------------------
    // UnityEvent
    //---------------------------------------
    protected override void Awake()
    {

        // These checks only log. Execution continues, so a missing reference fails later at its
        // first use.
        if (gameUI == null) { Debug.LogErrorFormat("gameUI is null."); }
        if (cam == null) { Debug.LogErrorFormat("cam is null."); }
        if (pm == null) { Debug.LogErrorFormat("pm is null."); }
        if (items == null) { Debug.LogErrorFormat("items is null."); }
        if (effects == null) { Debug.LogErrorFormat("effects is null."); }
        if (fields == null) { Debug.LogErrorFormat("fields is null."); }
        if (result == null) { Debug.LogErrorFormat("result is null."); }
        
        Application.targetFrameRate = 60;

        // Runs after the reference checks and the frame-rate setting, and before analytics,
        // haptics and data loading.
        base.Awake();

        AnalyticsService.Initialize();
        
        MMVibrationManager.iOSInitializeHaptics();

        // Loaded in Awake, before Start calls GoTitle, so GameUI.Initialize can already put the
        // saved name into the title input field.
        userData.LoadData();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    private void Start()
    {
        // Makes the first Initialize call. This also lets GameUI and HudController cache
        // GameManager.Instance before anything uses it per frame.
        GoTitle();
    }

    private void Update()
    {
        OnUpdate();
    }

    private void LateUpdate()
    {
        OnLateUpdate();
    }

    //---------------------------------------
    // External accessable method
    //---------------------------------------
    /// <summary>
    /// タイトル画面に遷移
    /// </summary>
    public void GoTitle()
    {
        // State is set before Initialize because the camera, GameUI and HudController read IsTitle
        // and IsGaming while they initialise.
        State = GameState.Title;
        Initialize();
    }

    public void GoGame()
    {
        // ReadyGo already counts as gaming. GameUI.Initialize therefore starts the hint coroutine,
        // which switches to Gaming about two seconds later.
        State = GameState.ReadyGo;
        Initialize();
    }

    public void GoResult(bool isStageClear = true)
    {
        // After the first call, later calls return here. If two DelayToShowUI coroutines overlap,
        // only one result screen is shown.
        if (IsTitle) { return; }
        if (IsResult) { return; }

        State = GameState.Result;

        // The ranking rows are filled before either result screen appears, because both screens
        // start the ranking display.
        gameUI.CheckRankData();

        if (isStageClear)
        {
            // クリア
            gameUI.ShowResultVictory();

            int level = 1;  // とりあえず1に固定
            System.Collections.Generic.Dictionary<string, object> data_win =
                new System.Collections.Generic.Dictionary<string, object>();
            // The win event carries the player's rank. The failure branch below sends ResultOrder
            // instead.
            data_win.Add("rank", pm.PlayerCtrl.Data.Rank);
            AnalyticsService.LevelComplete(level, data_win);
        }
        else
        {
            // やられちゃった！
            gameUI.ShowResultRingout();

            System.Collections.Generic.Dictionary<string, object> data_fail =
                new System.Collections.Generic.Dictionary<string, object>();
            data_fail.Add("result", pm.PlayerCtrl.Data.ResultOrder);
            AnalyticsService.GameOver(data_fail);

        }
    }

    public void ClearUserData()
    {
        // Clears the in-memory user data and also deletes every stored preference.
        userData.Clear();
        Core.Prefs.DeleteAll();
    }

    //プレイヤーの衝突判定から呼ばれる
    public void CheckGameOver()
    {
        // IsGaming is true in ReadyGo, Gaming and Result. This call is ignored only on the title.
        if (!IsGaming) { return; }
        StartCoroutine(DelayToShowUI(false));
    }

    //プレイヤーの勝利判定から呼ばれるかも
    public void CheckStageClear()
    {
        if (!IsGaming) { return; }

        // Computes the rank first, then plays the effect at the player's position, then pops the
        // victory text. The results wait 1.5 seconds, against the default 1 second for a game
        // over.
        result.ResultRank(pm.PlayerCtrl);
        effects.EffectPaper(pm.PlayerCtrl.transform.position);
        gameUI.ShowVictory(true);

        StartCoroutine(DelayToShowUI(true, 1.5F));
    }

    System.Collections.IEnumerator DelayToShowUI(bool isStageClear, float dt = 1f)
    {
        // The HUD is hidden at once. GoResult runs after dt seconds of scaled game time.
        gameUI.HideAllHud();
        yield return new WaitForSeconds(dt);
        GoResult(isStageClear);
    }

    public void Initialize()
    {
        // Reset comes first so the RefreshKills call inside gameUI.Initialize shows a count of
        // zero.
        record.Reset();

        fields.Initialize();
        // The player manager is initialised before gameUI, whose HUD setup reads the player
        // controller's HudName.
        pm.Initialize();
        gameUI.Initialize();
        cam.Initialize(IsTitle);
        items.Initialize();
        effects.Initialize();
        result.Initialize();
    }

    //---------------------------------------
    // Internal method
    //---------------------------------------
    private void OnUpdate()
    {
        // Items and players update only outside the title. The UI and camera update every frame,
        // including on the title.
        if (IsGaming)
        {
            items.OnUpdate();
            pm.OnUpdate();
        }
        gameUI.OnUpdate();
        cam.OnUpdate();

    }

    private void OnLateUpdate()
    {
        if (!IsGaming) { return; }
        pm.OnLateUpdate();
    }

    //---------------------------------------
    // 触覚
    //---------------------------------------
    public void HapticOnHit()
    {
        // Hits use a heavy impact; attacks and item pickups use a medium one.
        MMVibrationManager.Haptic(HapticTypes.HeavyImpact, false);
    }
    public void HapticOnAttack()
    {
        MMVibrationManager.Haptic(HapticTypes.MediumImpact, false);
    }
    public void HapticOnItem()
    {
        MMVibrationManager.Haptic(HapticTypes.MediumImpact, false);
    }

    //---------------------------------------
    // Debug
    //---------------------------------------
    private void OnTestKey()
    {

    }

    System.Collections.IEnumerator ScreenShot()
    {
        // Builds a .png name from the current local time. Slashes, spaces and colons become
        // hyphens so the timestamp is a usable file name.
        string file = string.Format("{0}.png", System.DateTime.Now);
        file = file.
            Replace("/", "-").
            Replace(" ", "-").
            Replace(":", "-");
        ScreenCapture.CaptureScreenshot(file);
        Debug.LogWarningFormat("ScreenShot:{0}", file);
        yield return null;
    }

    #region FACEBOOK_ON_PAUSE
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            // On pause, passes the elapsed game time and a screen label to analytics.
            AnalyticsService.FinalizeFacebookAutoData(Time.time, "Pause Screen", 0);
        }
    }
    void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            // When focus returns, the automatic data is sent.
            AnalyticsService.SendAutoDataToFacebook(true);
        }
    }
    #endregion
}
