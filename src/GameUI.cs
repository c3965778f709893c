/*
 * Drives the canvas: the title screen, the in-game hint, kill counter and outcome texts, and the
 * result ranking. GameManager calls Initialize on every state change. Initialize caches the
 * manager, resets every panel, and either shows the title or starts the hint coroutine, which
 * moves the state from ReadyGo to Gaming. GoResult calls CheckRankData and then one of the two
 * result methods, which hand control to the rank handler; OnUpdate lets a tap skip that sequence.
 * The remaining methods convert between world, viewport, screen and canvas coordinates for HUD and
 * effect placement.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Coffee.UIExtensions;
/// <summary>
/// ゲーム内のUI
/// </summary>
public class GameUI : MonoBehaviour
{
    //---------------------------------------
    // Inspector
    //---------------------------------------
    /// <summary>
    /// 手前のHUD一式
    /// </summary>
    [SerializeField]
    HudController hud;
    /// <summary>
    /// メッセージ表示背景
    /// </summary>
    [SerializeField]
    Image imgBackground;
    /// <summary>
    /// メッセージテキスト
    /// </summary>
    [SerializeField]
    TextMeshProUGUI textMessage;
    /// <summary>
    /// リスタートボタン
    /// </summary>
    [SerializeField]
    Button btnRestart;

    [Header("TITLE")]
    /// <summary>
    /// タイトル画面
    /// </summary>
    [SerializeField]
    GameObject title;
    /// <summary>
    /// プレイヤー名
    /// </summary>
    [SerializeField]
    TMP_InputField titleInputField;

    [Header("RESULT")]
    /// <summary>
    /// リザルト画面：ランキング
    /// </summary>
    [SerializeField]
    RankHandler rankHandler;
    /// <summary>
    /// リザルト画面：EXP表示：ベースオブジェクト
    /// </summary>
    [SerializeField]
    GameObject objExpBase;
    /// <summary>
    /// リザルト画面：EXP表示：テキスト
    /// </summary>
    [SerializeField]
    TextMeshProUGUI textExp;
    /// <summary>
    /// EXP表示の書式
    /// </summary>
    const string ExpDisplayFormat = "{0}/{1}";

    [Header("InGame")]
    /// <summary>
    /// ゲーム画面群
    /// </summary>
    [SerializeField]
    GameObject inGame;
    /// <summary>
    /// キル表示用テキスト：数
    /// </summary>
    [SerializeField]
    TextMeshProUGUI textKills;
    /// <summary>
    /// キル数アニメ
    /// </summary>
    [SerializeField]
    Animator animKillCounter;
    /// <summary>
    /// アタック開始前READY!
    /// </summary>
    [SerializeField]
    TextMeshProUGUI textReady;
    /// <summary>
    /// アタック開始前GO!
    /// </summary>
    [SerializeField]
    TextMeshProUGUI textGo;
    /// <summary>
    /// アタック終了時勝利表示テキスト
    /// </summary>
    [SerializeField]
    TextMeshProUGUI textVictory;
    /// <summary>        
    /// アタック終了時卑しく生き残りましたテキスト
    /// </summary>
    [SerializeField]
    TextMeshProUGUI textRingout;

    [Header("Side Popup")]
    /// <summary>
    /// 横ポップアップ機能
    /// </summary>
    [SerializeField]
    public SidePopupHandler side;

    [Header("Hint")]
    /// <summary>
    /// ドラッグヒント用：指トレイル
    /// </summary>
    [SerializeField]
    TrailRenderer trailFinger;
    /// <summary>
    /// ドラッグヒント用：指アニメ
    /// </summary>
    [SerializeField]
    Animator animFinger;
    //--- ドラグヒントテキスト用オブジェクト ---
    [SerializeField]
    GameObject objHints;

    [Header("Blur")]
    /// <summary>
    /// より簡単にブラーをかけるコンポーネント
    /// </summary>
    [SerializeField]
    UIEffectCapturedImage imgBlur;

    [Header("Debug")]
    /// <summary>
    /// デバッグ専用オブジェクトの親
    /// </summary>
    [SerializeField]
    GameObject objDebug;
    /// <summary>
    /// デバック用FPS表示
    /// </summary>
    [SerializeField]
    GameObject objFps;

    /// <summary>
    /// 勝利表示のイージング
    /// </summary>
    [SerializeField]
    LeanTweenType easeVictory = LeanTweenType.easeOutBounce;

    //GameManagerのインスタンス
    GameManager gm;
    //Cameraインスタンス
    Camera canvasCam;
    //canvasのrec transform
    RectTransform rect;
    //canvas using
    Canvas canvas;

    private void Awake()
    {
        if (title == null) { Debug.LogErrorFormat("title is null."); }
        if (hud == null) { Debug.LogErrorFormat("hud is null."); }
        if (imgBackground == null) { Debug.LogErrorFormat("imgBackground is null."); }
        if (textMessage == null) { Debug.LogErrorFormat("textMessage is null."); }
        if (imgBlur == null) { Debug.LogErrorFormat("imgBlur is null."); }
        if (rankHandler == null) { Debug.LogErrorFormat("rankHandler is null."); }
        if (objExpBase == null) { Debug.LogErrorFormat("objExpBase is null."); }
        if (textExp == null) { Debug.LogErrorFormat("textExp is null."); }
        if (side == null) { Debug.LogErrorFormat("side is null."); }
        if (objDebug == null) { Debug.LogErrorFormat("objDebug is null."); }
        if (objFps == null) { Debug.LogErrorFormat("objFps is null."); }
        // In non-development builds the FPS and debug objects are forced off if either was left
        // active in the scene.
        if (!Debug.isDebugBuild)
        {
            if (objFps.activeSelf || objDebug.activeSelf)
            {
                objFps.SetActive(false);
                objDebug.SetActive(false);
                Debug.LogWarningFormat("Development Build is OFF.");
            }
        }
        if (objHints == null) { Debug.LogErrorFormat("objHints is null."); }
        if (animFinger == null) { Debug.LogErrorFormat("animFinger is null."); }
        if (trailFinger == null) { Debug.LogErrorFormat("trailFinger is null."); }
        if (textReady == null) { Debug.LogErrorFormat("textReady is null."); }
        if (textGo == null) { Debug.LogErrorFormat("textGo is null."); }
        if (textVictory == null) { Debug.LogErrorFormat("textVictory is null."); }
        if (textRingout == null) { Debug.LogErrorFormat("textRingout is null."); }

        canvas = GetComponent<Canvas>();
        rect = GetComponent<RectTransform>();
        // Overlay canvases need a null camera in RectTransformUtility calls. Every conversion
        // below passes canvasCam for this reason.
        canvasCam = (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
            ? null : canvas.worldCamera;

        // Registered once. The name is stored when editing ends, through
        // HudController.SetupPlayerName, which needs the manager reference that Initialize gives
        // it.
        titleInputField.onEndEdit.AddListener(hud.SetupPlayerName);

        rankHandler.gameObject.SetActive(true);

    }

    public void Initialize()
    {
        // Cached here, so OnUpdate, FingerHint and RefreshKills all depend on Initialize having
        // run first.
        gm = GameManager.Instance;

        hud.Initialize();

        // 横からのポップアップ
        side.Initialize();
        // リザルトランキング
        rankHandler.Initialize();
        //ハンドラのアクションをセット
        rankHandler.CallBackNextGame = gm.GoGame;
        rankHandler.CallBackNoThanks = gm.GoTitle;

        //ドラグヒント
        trailFinger.Clear();
        trailFinger.emitting = false;
        objHints.SetActive(false);

        objExpBase.SetActive(false); // EXPを随時非表示

        textVictory.gameObject.SetActive(false);
        textRingout.gameObject.SetActive(false);

        // タイトルのフィールドにプレイヤー名をセット
        titleInputField.text = gm.UserData.GetName();

        //シーン切り替え時にブラー対象が残る場合回避
        imgBlur.enabled = false;
        // The background, message and restart button start hidden in every state; only the result
        // screens turn the background back on.
        ShowBackground(false);
        ShowMessage(false, string.Empty);
        ShowRestart(false);

        ShowTitle(gm.IsTitle);

        // Only outside the title is the kill counter animation rewound to the start of its IDLE
        // state.
        if (gm.IsGaming)
        {
            // アニメをキルアニメ開始位置に戻す
            animKillCounter.Play("IDLE", 0, 0);
        }
        RefreshKills();    // キル表示：GameManagerの数値を表示されてるものに同期
        // On the title this hides every hint element. In ReadyGo it starts the two-second READY/GO
        // sequence that ends in Gaming.
        ShowHint(gm.IsGaming); // ドラグヒント開始
    }

    public void OnUpdate()
    {
        side.OnUpdate();
        // リザルトスキップ処理
        if (gm.IsResult && rankHandler.CanSkip && Input.GetMouseButtonDown(0))
        {
            rankHandler.SkipEntry(true);
            rankHandler.DoCountExp();
        }
    }

    /// <summary>
    /// EXPが増加上昇するのを表現
    /// </summary>
    public void ShowExp(bool isShow, int upper, int lower)
    {
        // SetActive is called only when visibility actually changes.
        if (objExpBase.activeSelf != isShow)
        {
            objExpBase.SetActive(isShow);
        }
        if (isShow)
        {
            // For example, upper 30 and lower 100 display as "30/100". The text is left unchanged
            // while hidden.
            textExp.text = string.Format(ExpDisplayFormat, upper, lower);
        }
    }

    /// <summary>
    /// ゲームUIの表示を操作する
    /// </summary>
    /// <param name="isShow">true:表示開始 false:表示終了</param>
    public void ShowHint(bool isShow)
    {
        if (isShow)
        {
            StartCoroutine(FingerHint());
        }
        else
        {
            trailFinger.Clear();
            objHints.SetActive(false);
            textReady.gameObject.SetActive(false);
            textGo.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// ドラグヒント
    /// </summary>
    IEnumerator FingerHint()
    {
        // 演出セット
        trailFinger.Clear();
        trailFinger.emitting = true;
        objHints.SetActive(true);
        textReady.gameObject.SetActive(true);
        textGo.gameObject.SetActive(false);
        // Replays the finger animation from normalized time 0 so that it restarts with each hint.
        animFinger.Play(0, -1, 0);
        // ドラグテキストアニメの準備
        float dt = 0.5f;
        float factor = 1.5f;
        var obj = textReady.gameObject;
        // Any tween still running on the text is cancelled, and the scale is reset to 1. The text
        // then grows to 1.5 over 0.5 seconds with an overshoot.
        LeanTween.cancel(obj);
        obj.transform.localScale = Vector3.one;
        LeanTween.scale(obj, Vector3.one * factor, dt).setEase(LeanTweenType.easeOutBack);
        // 1秒間だけドラグヒント
        yield return new WaitForSeconds(1);

        // ここから演出
        textReady.gameObject.SetActive(false);
        textGo.gameObject.SetActive(true);
        var obj1 = textGo.gameObject;
        LeanTween.cancel(obj1);
        obj1.transform.localScale = Vector3.one;
        LeanTween.scale(obj1, Vector3.one * factor, dt).setEase(LeanTweenType.easeOutBack);

        // 1秒間だけゴーテキスト
        yield return new WaitForSeconds(1);

        trailFinger.emitting = false;
        trailFinger.Clear();
        objHints.SetActive(false);
        textReady.gameObject.SetActive(false);
        textGo.gameObject.SetActive(false);
        // Two seconds after the hint starts, the game moves from ReadyGo to Gaming here. It is the
        // only shown place that sets Gaming.
        gm.State = GameState.Gaming;    // Gaming状態に移行
    }

    /// <summary>
    /// PlayerController::AttackGauge,TargetGaugeの数値をセット
    /// </summary>
    public void RefreshKills()
    {
        // Shows the match record's kill count, for example " x 3". A count of 0 is written without
        // animation.
        int num = gm.Record.Kills;
        textKills.text = " x " + num;  // プレイヤーのキル数を表示
        if (num >= 1)
        {
            // キル数が1以上の場合演出する
            float dt = 0.5f;
            float factor = 1.5f;
            // Animates the parent of the text. It starts at 1.5 and bounces back to 1 over 0.5
            // seconds.
            var obj = textKills.transform.parent.gameObject;
            LeanTween.cancel(obj);
            obj.transform.localScale = Vector3.one * factor;
            LeanTween.scale(obj, Vector3.one, dt).setEase(LeanTweenType.easeOutBounce);
        }
    }

    public void CheckRankData()
    {
        int maxPlayer = gm.pm.Config.MaxPlayers;
        // Fills one row for each order from 1 up to MaxPlayers. Orders with no controller get "-"
        // and a score of 0, so rows left from an earlier match are overwritten.
        for (int order = 1; order <= maxPlayer; order++)
        {
            var ctrl = gm.result.GetDataFromOrder(order);
            if (ctrl != null)
            {
                rankHandler.SetupLine(order, ctrl.Data.HudName, ctrl.Data.GetScore(order), ctrl.IsPlayer);
            }
            else
            {
                rankHandler.SetupLine(order, "-", 0, false);
            }
        }
    }

    public void UpdateRankData(PlayerController ctrl)
    {
        // Rewrites only the row at this controller's ResultOrder, with the score computed for that
        // order.
        int order = ctrl.Data.ResultOrder;
        rankHandler.SetupLine(order, ctrl.Data.HudName, ctrl.Data.GetScore(order), ctrl.IsPlayer);
    }

    public void ShowResultRingout()
    {
        // Both result screens first hide the victory text. This lets the ring-out text pass
        // ShowRingOut's guard.
        rankHandler.ResultExpToRank();

        ShowVictory(false);
        ShowRingOut(true);
        title.SetActive(false);
        inGame.SetActive(true);
        hud.ShowAllHud(false);
        ShowBackground(true);

        //ランキングミーティングを開始する
        rankHandler.SkipEntry(false);
        // The ring-out path skips the entry animation and goes straight to counting EXP. The
        // victory path below plays the entry through DoEntry instead.
        rankHandler.DoCountExp();
    }

    public void ShowResultVictory()
    {
        rankHandler.ResultExpToRank();

        ShowVictory(false);
        ShowRingOut(false);
        title.SetActive(false);
        inGame.SetActive(true);
        hud.ShowAllHud(false);
        ShowBackground(true);

        rankHandler.DoEntry(true);
    }

    /// <summary>
    /// タイトル表示を操作し、HudやUIの表示・非表示を操作する
    /// </summary>
    /// <param name="show">true：表示</param>
    public void ShowTitle(bool show)
    {
        // Title and in-game groups are mutually exclusive, and the background is always hidden
        // here.
        title.SetActive(show);
        inGame.SetActive(!show);
        ShowBackground(false);
    }
    /// <summary>
    /// プレイヤーとCPUのHUDを非表示にする
    /// </summary>
    public void HideAllHud()
    {
        hud.ShowAllHud(false);
    }
    /// <summary>
    /// プレイヤーが卑しく生き残りましたを表示する
    /// </summary>
    /// <param name="isShow">True:表示</param>
    public void ShowRingOut(bool isShow)
    {
        // Showing is refused while the victory text is visible, so the two outcome texts never
        // appear together. Hiding always applies.
        if (isShow && textVictory.gameObject.activeSelf)
        {
            return;
        }
        textRingout.gameObject.SetActive(isShow);
    }

    /// <summary>
    /// プレイヤの勝利表示を行う
    /// </summary>
    /// <param name="isShow"></param>
    public void ShowVictory(bool isShow)
    {
        // This is the mirror of ShowRingOut's guard: the victory text cannot appear over the
        // ring-out text.
        if (isShow && textRingout.gameObject.activeSelf)
        {
            return;
        }
        textVictory.gameObject.SetActive(isShow);
        if (isShow)
        {
            var obj = textVictory.gameObject;
            float dt = 0.5f;
            float factor = 1.5f;
            LeanTween.cancel(obj);
            // The text starts at 1.5 times its size and settles to 1 over 0.5 seconds, using the
            // easing chosen in the inspector.
            obj.transform.localScale = Vector3.one * factor;
            LeanTween.scale(obj, Vector3.one, dt).setEase(easeVictory);
        }
    }

    /// <summary>
    /// リスタートボタンの表示切り替え
    /// </summary>
    /// <param name="show"></param>
    void ShowRestart(bool show)
    {
        btnRestart.gameObject.SetActive(show);
    }
    /// <summary>
    /// 背景表示をする
    /// </summary>
    /// <param name="show"></param>
    void ShowBackground(bool show)
    {
        imgBackground.gameObject.SetActive(show);
    }

    /// <summary>
    /// メッセージ表示を操作、同時にメッセージ内容もセットできる
    /// </summary>
    /// <param name="show">表示か非表示か</param>
    /// <param name="str">表示するメッセージ</param>
    public void ShowMessage(bool show, string str)
    {
        textMessage.gameObject.SetActive(show);
        if (show)
        {
            textMessage.text = str;
        }
    }

    public bool CheckInScreen(Vector3 worldPos)
    {
        // Viewport coordinates run from 0 to 1 on each axis, with the edges counted as inside. For
        // example, (0.5, 1.2) returns false because y is above the top.
        Vector3 viewPortPos = Camera.main.WorldToViewportPoint(worldPos);
        if (viewPortPos.x < 0 || 1 < viewPortPos.x)
        {
            return false;
        }
        if (viewPortPos.y < 0 || 1 < viewPortPos.y)
        {
            return false;
        }
        return true;
    }

    public Vector3 ViewportToWorldPoint(Vector2 point)
    {
        // Uses the near clip plane distance, so the returned point lies on the camera's near
        // plane.
        Vector3 v = new Vector3(point.x, point.y, Camera.main.nearClipPlane);
        return Camera.main.ViewportToWorldPoint(v);
    }
    /// <summary>
    /// ワールド座標内にあるワールド座標をワールド座標に近いUI座標に変換する
    /// </summary>
    /// <param name="rect">UIのRectTransform</param>
    /// <param name="worldPos">worldPos座標</param>
    /// <returns></returns>
    public Vector3 WorldPointInRectangle(RectTransform rect, Vector3 worldPos)
    {
        // Projects through the main camera to screen space. It then casts onto the given rect's
        // plane using the canvas camera.
        Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, worldPos);
        Vector3 ret = Vector3.zero;
        RectTransformUtility.ScreenPointToWorldPointInRectangle(rect, screenPos, canvasCam, out ret);
        return ret;
    }
    public Vector3 WorldPointInRectangle(Vector3 worldPos)
    {
        // Uses this canvas's own RectTransform.
        return WorldPointInRectangle(rect, worldPos);
    }
    /// <summary>
    /// スクリーン座標をワールド座標に近いUI座標に変換する
    /// </summary>
    /// <param name="screenPos">スクリーン座標</param>
    /// <returns></returns>
    public Vector3 ScreenPointToWorldPointInRectangle(Vector2 screenPos)
    {
        Vector3 ret = Vector3.zero;
        RectTransformUtility.ScreenPointToWorldPointInRectangle(rect, screenPos, canvasCam, out ret);
        return ret;
    }

    /// <summary>
    /// スクリーン座標をワールド座標に近いUI座標に変換する
    /// </summary>
    /// <param name="screenPos">スクリーン座標</param>
    /// <returns></returns>
    public Vector2 ScreenPointToLocalPointInRectangle(RectTransform rect1, Vector2 screenPos)
    {
        Vector2 ret = Vector2.zero;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rect1, screenPos, canvasCam, out ret);
        return ret;
    }

    //ワールド座標からスクリーンポジションのRectTransform座標に変換する
    public Vector2 WorldPointInRectangleLocalPoint(Vector2 worldPos)
    {
        // The parameter is a Vector2, so the world point is converted with z equal to 0.
        Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, worldPos);
        Vector2 ret = Vector2.zero;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, screenPos, canvasCam, out ret);
        return ret;
    }

    /// <summary>
    /// 配置の為のポジションを、カメラ面に近いように補正
    /// </summary>
    /// <param name="from">from position</param>
    /// <returns></returns>
    public Vector3 GetEffectPos(Vector3 from)
    {
        // Moves the point 2 units toward the main camera. For example, from (0,0,0) with the
        // camera at (0,0,-10), the result is (0,0,-2).
        Vector3 vec = (Camera.main.transform.position - from).normalized;
        float len = 2.0f;
        return from + vec * len;
    }
}
