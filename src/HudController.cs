/*
 * Keeps name labels on screen for the player and each CPU. Awake clones the player's HUD object
 * once for every child under parentCpu and records each clone's transform, text and arrow in
 * parallel lists that share one index. Initialize writes the names, measures this rect's corners
 * and size, and shows or hides every label. During play, FixedUpdate projects each on-stage CPU
 * onto the canvas and clamps its label inside the bounds. When clamped, an edge arrow shows and
 * the text is offset and rotated.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class HudController : MonoBehaviour
{

    //---------------------------------------
    // Inspector
    //---------------------------------------
    /// <summary>
    /// CPUキャラオブジェクト群
    /// </summary>
    [SerializeField]
    GameObject parentCpu;
    /// <summary>
    /// HUDプレファブ
    /// </summary>
    [SerializeField]
    RectTransform prefabHud;

    //---------------------------------------
    // Private Files
    //---------------------------------------
    /// <summary>
    /// プレイヤーHUDテキスト
    /// </summary>
    TextMeshProUGUI playerName;
    /// <summary>
    /// CPUキャラ群
    /// </summary>
    [SerializeField]
    List<PlayerController> cpuArray = new List<PlayerController>();

    /// <summary>
    /// CPUのHUD群
    /// </summary>
    [SerializeField]
    List<RectTransform> cpuHudArray = new List<RectTransform>();

    /// <summary>
    /// CPU表示HUD内の各種テキスト群
    /// </summary>
    [SerializeField]
    List<TextMeshProUGUI> cpuTextArray = new List<TextMeshProUGUI>();

    /// <summary>
    /// CPU表示HUD内の各種矢印群 
    /// </summary>
    [SerializeField]
    List<GameObject> cpuArrowArray = new List<GameObject>();

    /// <summary>
    /// Cpuのポップアップ追加のテキストデフォ
    /// </summary>
    [SerializeField]
    string cpuExtraContent = string.Empty; //for optional usage
    [SerializeField]
    Vector2 textPosBound = Vector2.zero;
    [SerializeField]
    Vector2 textPosUnbound = Vector2.zero;

    GameManager gm;
    GameUI ui;

    RectTransform rect;
    Vector3 maxCorner;
    Vector3 minCorner;
    float width;
    float height;
    float offsetX;
    float offsetY;
    Vector2 screenCenter;

    private void Awake()
    {
        if (parentCpu == null) { Debug.LogErrorFormat("parentCpu is null."); }
        if (prefabHud == null) { Debug.LogErrorFormat("prefabHud is null."); }
        rect = GetComponent<RectTransform>();
        // The arrow image on the player HUD is deactivated before cloning. The clones therefore
        // start with it hidden, and Setup has to search inactive children to find them.
        prefabHud.GetComponentInChildren<Image>().gameObject.SetActive(false);
        Setup();
    }

    private void Setup()
    {
        int cpuNum = parentCpu.transform.childCount;
        // The four lists are rebuilt together, and index i in each one belongs to the i-th child
        // of parentCpu.
        cpuArray.Clear();
        cpuHudArray.Clear();
        cpuTextArray.Clear();
        cpuArrowArray.Clear();

        for (int inx = 0; inx < cpuNum; inx++)
        {
            var ctrl = parentCpu.transform.GetChild(inx).GetComponent<PlayerController>();
            cpuArray.Add(ctrl);

            var obj = Instantiate(prefabHud.gameObject, transform);
            obj.name = ctrl.name;

            var cpuText = obj.GetComponentInChildren<TextMeshProUGUI>();
            cpuTextArray.Add(cpuText);
            var cpuArrow = obj.GetComponentInChildren<Image>(true);
            cpuArrowArray.Add(cpuArrow.gameObject);

            var hud = obj.GetComponent<RectTransform>();
            cpuHudArray.Add(hud);
        }
        // Taken from the player HUD object itself, which also serves as the clone source.
        playerName = prefabHud.GetComponentInChildren<TextMeshProUGUI>();
    }

    /// <summary>
    /// パラメータ初期化、HUD用表示セットアップ（位置調整）
    /// </summary>
    public void Initialize()
    {
        gm = GameManager.Instance;
        ui = gm.gameUI;

        playerName.text = gm.pm.PlayerCtrl.Data.HudName;

        int inx = 0;
        foreach (PlayerController cpu in cpuArray)
        {
            cpuTextArray[inx].text = cpuExtraContent + cpu.Data.HudName;
            inx++;
        }

        width = Screen.width;
        height = Screen.height;
        // Half of this rect's sizeDelta is used as the inset that keeps clamped labels inside the
        // corners.
        offsetX = Mathf.Abs(rect.sizeDelta.x * 0.5f);
        offsetY = Mathf.Abs(rect.sizeDelta.y * 0.5f);
        screenCenter = new Vector2(width * 0.5f, height * 0.5f);

        // Labels are hidden on the title and shown in any other state.
        ShowAllHud(gm.IsGaming);

        var v = new Vector3[4];
        // GetLocalCorners returns bottom-left first and top-right third, giving the minimum and
        // maximum bounds.
        rect.GetLocalCorners(v);
        minCorner = v[0];
        maxCorner = v[2];
    }

    /// <summary>
    /// 名前入力更新時にPlayerDataへ保存する
    /// </summary>
    /// <param name="message">プレイヤ名データ</param>
    public void SetupPlayerName(string message)
    {
        // Saves through the GameManager reference that Initialize caches.
        gm.UserData.SetName(message);
    }

    void OnValidate()
    {
        // In the editor, the corners are recomputed only once Awake has cached the rect.
        if (rect == null) { return; }
        var v = new Vector3[4];
        rect.GetLocalCorners(v);
        minCorner = v[0];
        maxCorner = v[2];
    }

    /// <summary>
    /// CPUとプレイヤのHUDの表示を操作する
    /// </summary>
    /// <param name="show"></param>
    public void ShowAllHud(bool show)
    {
        //プレイヤのHUD
        prefabHud.gameObject.SetActive(show);
        //CpuのHUD
        foreach (RectTransform rtCpu in cpuHudArray)
        {
            rtCpu.gameObject.SetActive(show);
        }
    }
    /// <summary>
    /// ポップアップHUDをCPUの座標にオーバーラップさせる
    /// </summary>
    private void SyncPosition(RectTransform target, RectTransform targetText, Vector3 pos, int inx)
    {
        Vector3 screenPos = Camera.main.WorldToScreenPoint(pos);
        Vector2 rectPos = ui.ScreenPointToLocalPointInRectangle(rect, screenPos);

        // Example: with corners at x from -540 to 540 and offsetX 50, x is limited to the range
        // -490 to 490. A projected x of 700 becomes 490.
        float x = Mathf.Clamp(rectPos.x, minCorner.x + offsetX, maxCorner.x - offsetX);
        float y = Mathf.Clamp(rectPos.y, minCorner.y + offsetY, maxCorner.y - offsetY);

        Vector2 pos2d = new Vector2(x, y);
        target.transform.localPosition = pos2d;

        bool need = false;
        // The bounds are compared with <=, so a label exactly on the inset edge still counts as
        // clamped and gets an arrow.
        if (x <= minCorner.x + offsetX || maxCorner.x - offsetX <= x)
        {
            need = true;
        }
        else if (y <= minCorner.y + offsetY || maxCorner.y - offsetY <= y)
        {
            need = true;
        }
        float deg = 0;
        if (need)
        {
            // The angle is measured from this rect's local origin to the clamped position. It is
            // shifted by -90 degrees and applied to the text's rotation. For (490, 0) this gives
            // -90.
            deg = -90 + Mathf.Atan2(pos2d.y, pos2d.x) * Mathf.Rad2Deg;
        }
        cpuArrowArray[inx].SetActive(need);
        // The inspector supplies separate text offsets for clamped and unclamped labels.
        targetText.anchoredPosition = need ? textPosBound : textPosUnbound;
        targetText.transform.localEulerAngles = new Vector3(0, 0, deg);
    }

    /// <summary>
    /// プレイヤと各CPUとの位置関係でHUD位置補正を、フレーム固定間隔で行う
    /// </summary>
    void FixedUpdate()
    {
        // Runs on the physics step. On the title the labels stay where they are.
        if (!gm.IsGaming) { return; }

        int inx = 0;
        foreach (PlayerController cpu in cpuArray)
        {
            if (cpu.IsStage)
            {
                // The index advances for every CPU, on stage or not, so it stays aligned with the
                // parallel lists.
                SyncPosition(cpuHudArray[inx], cpuTextArray[inx].transform.GetComponent<RectTransform>(),
                     cpu.transform.position, inx);
            }
            else if (cpuHudArray[inx].gameObject.activeSelf)
            {
                // Off-stage CPUs lose their label here. This loop never turns a label back on;
                // only ShowAllHud does.
                cpuHudArray[inx].gameObject.SetActive(false);
            }
            inx++;
        }
    }
}
