/*
 * Runs the end-of-match ranking screen, which has eight rank rows with scores, a title, two
 * buttons and an experience bar. DoEntry builds a LeanTween sequence that slides the rows in from
 * the right, bottom row first. It then scales in the title and both buttons, starts the experience
 * count and only then re-enables input. SkipEntry cancels that sequence and snaps everything to
 * its final state. ResultExpToRank must run before the experience display, because ShowExp and
 * CountExp read the old rank, old experience and gain that it captures. Initialize must run first,
 * as it fetches the GameManager the experience methods use.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RankHandler : MonoBehaviour
{
    [Header("Page")]
    [SerializeField]
    GameObject objLayout = null;

    [Header("Text")]
    [SerializeField]
    TextMeshProUGUI textTitle = null;
    [SerializeField]
    TextMeshProUGUI[] textArray = null;
    [SerializeField]
    TextMeshProUGUI[] textScores = null;

    [Header("Title Color")]
    [SerializeField]
    Image imgTitle = null;
    [Header("Player Color")]
    [SerializeField]
    Color playerColor = Color.yellow;
    [SerializeField]
    Color colorRingout = Color.blue;
    [SerializeField]
    Color colorVictory = Color.yellow;

    [Header("Button")]
    [SerializeField]
    Button btnNextGame = null;
    [SerializeField]
    Button btnNoThanks = null;
    /// <summary>
    /// Invoked by OnClickNextGame only while canControl is true; left null, a click does nothing.
    /// </summary>
    public Action CallBackNextGame = null;
    public Action CallBackNoThanks = null;
    /// <summary>
    /// {0} is an optional colour tag (empty for non-players), {1} a size percentage, {2} the row's
    /// own object name, and {3} the display name placed at 20% of the line width with a TMP pos
    /// tag.
    /// </summary>
    const string RankDisplayFormat = "{0}<size={1}%>{2}<pos=20%>{3}";
    const string ScoreDisplayFormat = "{0}<size={1}%>{2}";
    const string PlayerColorDisplayFormat = "<color=#{0}>";
    /// <summary>
    /// False while DoEntry is animating, which makes both click handlers ignore input.
    /// </summary>
    [SerializeField]
    bool canControl = true;

    /// <summary>
    /// True exactly while the entry animation is running, which is when SkipEntry has something to
    /// cut short.
    /// </summary>
    public bool CanSkip { get { return !canControl; } }

    /// <summary>
    /// Missing references are only logged, so a later use of any of them throws.
    /// </summary>
    void Awake ()
    {
        if (textTitle == null) {
            Debug.LogErrorFormat("textTitle is null.");
        }

        if (textArray == null) {
            Debug.LogErrorFormat("textArray is null.");
        }

        if (textScores == null) {
            Debug.LogErrorFormat("textScores is null.");
        }

        if (btnNextGame == null) {
            Debug.LogErrorFormat("btnNextGame is null.");
        }

        if (btnNoThanks == null) {
            Debug.LogErrorFormat("btnNoThanks is null.");
        }

        if (objLayout == null) {
            Debug.LogErrorFormat("objLayout is null.");
        }

        if (objExpBar == null) {
            Debug.LogErrorFormat("objExpBar is null.");
        }

        // Keeps the panel hidden until DoEntry or SkipEntry shows it.
        objLayout.SetActive(false);
    }

    /// <summary>
    /// Resets both sequences and the exp bar tween so that a previous result screen cannot keep
    /// animating into this one, then blanks all eight rows.
    /// </summary>
    public void Initialize()
    {
        gm = Singleton<GameManager>.Instance;

        if (seq != null)
        {
            seq.reset();
        }

        if (seq_exp != null)
        {
            seq_exp.reset();
        }

        LeanTween.cancel(objExpBar);

        objLayout.SetActive(false);

        objExpBar.SetActive(false);

        // Ranks are 1-based, so textArray and textScores need at least eight entries each.
        ClearLine(1);
        ClearLine(2);
        ClearLine(3);
        ClearLine(4);
        ClearLine(5);
        ClearLine(6);
        ClearLine(7);
        ClearLine(8);

        textTitle.text = "";
    }

    /// <summary>
    /// Fills every row with sample data, with the player in last place, and plays the full entry
    /// animation.
    /// </summary>
    public void DoTest()
    {
        SetupLine(1, "CPU1", 10000);
        SetupLine(2, "CPU2", 1000);
        SetupLine(3, "CPU3", 500);
        SetupLine(4, "CPU4", 300);
        SetupLine(5, "CPU5", 200);
        SetupLine(6, "CPU6", 100);
        SetupLine(7, "CPU7", 10);
        SetupLine(8, "PLAYER", 1, true);

        DoEntry();
    }

    // ------------------------------------------------------------

    // Exp Bar

    // ------------------------------------------------------------
    [Header("Exp Bar")]
    [SerializeField]
    GameObject objExpBar = null;

    [Header("Debug")]
    [SerializeField]
    int playerInx = 0;

    /// <summary>
    /// Snapshot taken by ResultExpToRank before the gain is stored; CountExp advances lastRank as
    /// the bar wraps.
    /// </summary>
    int lastRank = 0;
    int lastExp = 0;
    int addExp = 0;

    /// <summary>
    /// Reads the rank and experience before AddExp so the display can animate from the old values,
    /// then applies the gain, any rank-up and a save in that order.
    /// </summary>
    public void ResultExpToRank()
    {
        var pc = gm.pm.PlayerCtrl;
        var pd = pc.Data;

        lastRank = gm.UserData.GetRank();
        lastExp = gm.UserData.GetExp();
        addExp = pd.GetScore((int)PlayerData.ScoreID.EXP);

        gm.UserData.AddExp(addExp);
        gm.UserData.SetRankUp();
        gm.UserData.SaveData();

        Debug.LogWarningFormat("#{0} +{1}", pd.ResultOrder, pd.GetScore((int)PlayerData.ScoreID.EXP));
        Debug.LogWarningFormat("exp:{0} -> {1}", lastExp, lastExp + addExp);
        Debug.LogWarningFormat("rank:{0} -> {1}", lastRank, gm.UserData.GetRank());
    }

    /// <summary>
    /// Shows the bar at the pre-gain value, measured against the requirement for the rank after
    /// lastRank.
    /// </summary>
    void ShowExp()
    {
        LeanTween.cancel(objExpBar);
        objExpBar.SetActive(true);
        var upper = gm.UserData.GetRankUpRequired(lastRank + 1);
        var value = lastExp;
        gm.gameUI.ShowExp(true, value, upper);
    }

    /// <summary>
    /// Shows the stored experience after the gain, using whatever GetRankUpRequired(0) returns as
    /// the bar's upper bound.
    /// </summary>
    void ShowFinalExp ()
    {
        gm.gameUI.ShowExp(true, gm.UserData.GetExp(), gm.UserData.GetRankUpRequired(0));
    }

    /// <summary>
    /// Tweens from 0 to addExp over dt seconds, and each update displays the start value plus the
    /// rounded tween value. On reaching the requirement, the rank advances, the requirement is
    /// subtracted from the base and the next one is fetched. For example, with lastExp 80, upper
    /// 100 and addExp 50, a tween value of 20 shows 100 and wraps so the base becomes -20. A value
    /// of 30 then shows 10 against the next rank's requirement.
    /// </summary>
    void CountExp(float dt = 1f)
    {
        var upper = gm.UserData.GetRankUpRequired(lastRank + 1);
        var value = lastExp;

        LeanTween.cancel(objExpBar);

        objExpBar.SetActive(true);

        LeanTween
            .value(objExpBar, 0, addExp, dt)
            .setEase(LeanTweenType.easeOutExpo)
            .setOnUpdate((float val) => {
                var temp_value = value + Mathf.RoundToInt(val);
                gm.gameUI.ShowExp(true, temp_value, upper);

                if (temp_value >= upper)
                {
                    lastRank++;
                    value -= upper;
                    upper = gm.UserData.GetRankUpRequired(lastRank + 1);
                }
            });
    }

    LTSeq seq_exp;

    /// <summary>
    /// Timeline: show the starting bar, wait 1s, count for 1s, wait 1s, then cancel any count still
    /// running and show the final stored values.
    /// </summary>
    public void DoCountExp()
    {
        seq_exp = LeanTween.sequence(true);
        seq_exp.append(() => {
            ShowExp();
        });
        seq_exp.append(1f);
        seq_exp.append(() => {
            CountExp(1f);
        });
        seq_exp.append(1f);
        seq_exp.append(() => {
            LeanTween.cancel(objExpBar);
            ShowFinalExp();
        });
    }

    LTSeq seq;
    GameManager gm;

    /// <summary>
    /// Cancels every entry tween, puts the rows at local zero (where FromRightCutIn ends them) and
    /// restores the title and buttons to scale one. It then makes them all visible and re-enables
    /// the buttons at once.
    /// </summary>
    public void SkipEntry(bool isVictory = true)
    {
        canControl = true;

        if (seq != null)
        {
            seq.reset();
        }

        var tLen = 8;
        var tInx = 0;
        for (int i = 0; i < tLen; i++)
        {
            // Visits rows in the same bottom-up order as DoEntry, although the end state does not
            // depend on order.
            tInx = (tLen - 1) - i;
            var obj = textArray[tInx].transform.parent.gameObject;
            LeanTween.cancel(obj);
            obj.transform.localPosition = Vector3.zero;
        }

        var objTitle = textTitle.transform.parent.gameObject;
        var objNextGame = btnNextGame.gameObject;
        var objNoThanks = btnNoThanks.gameObject;

        LeanTween.cancel(objExpBar);
        LeanTween.cancel(objTitle);
        LeanTween.cancel(objNextGame);
        LeanTween.cancel(objNoThanks);

        objTitle.transform.localScale = Vector3.one;
        objNextGame.transform.localScale = Vector3.one;
        objNoThanks.transform.localScale = Vector3.one;

        objLayout.SetActive(true);
        objTitle.SetActive(true);
        imgTitle.color = isVictory ? colorVictory : colorRingout;
        objNextGame.SetActive(true);
        objNoThanks.SetActive(true);
    }

    /// <summary>
    /// The row slides are started here, outside the sequence, each with its own delay. After the
    /// loop easeTime is 7 × 0.2 = 1.4, so the 0.5 + 1.4 = 1.9s wait covers the last row's delay
    /// plus its 0.5s slide before the title appears.
    /// </summary>
    public void DoEntry(bool isVictory = true)
    {
        int idx;
        int tLen = 8;
        float easeTime = 1f;
        float time = 0.2f;

        // Clicks are ignored until the final sequence step sets this back.
        canControl = false;

        seq = LeanTween.sequence(true);

        seq.append(() =>
        {
            objLayout.SetActive(true);
            textTitle.transform.parent.gameObject.SetActive(false);
            imgTitle.color = isVictory ? colorVictory : colorRingout;
            btnNextGame.gameObject.SetActive(false);
            btnNoThanks.gameObject.SetActive(false);

            ShowExp();
        });
        for (int i = 0; i < tLen; i++)
        {
            // idx runs 7 down to 0, so the rank-8 row gets delay 0 and the rank-1 row delay 1.4s.
            idx = (tLen - 1) - i;
            easeTime = i * time;
            FromRightCutIn(textArray[idx].transform.parent.gameObject, easeTime);
        }
        seq.append(0.5f + easeTime);
        seq.append(() => {
            textTitle.transform.parent.gameObject.SetActive(true);
        });
        // Appending the tween itself makes the sequence wait for its 0.5s scale before the next
        // step.
        seq.append(ScaleIn(textTitle.transform.parent.gameObject));
        seq.append(() => {
            btnNextGame.gameObject.SetActive(true);
        });
        seq.append(ScaleIn(btnNextGame.gameObject));
        seq.append(() => {
            btnNoThanks.gameObject.SetActive(true);
        });
        seq.append(ScaleIn(btnNoThanks.gameObject));
        // DoCountExp starts its own independent sequence, so the next step re-enables input while
        // the experience is still counting.
        seq.append(() => {
            DoCountExp();
        });
        seq.append(() => {
            canControl = true;
        });
    }

    /// <summary>
    /// Places the object three screen widths to the right in local units, then eases it back to x =
    /// 0 over 0.5s after the delay. The cancel lets a half-finished slide restart cleanly.
    /// </summary>
    LTDescr FromRightCutIn(GameObject obj, float delay = 0f)
    {
        float time = 0.5f;

        LeanTween.cancel(obj);
        obj.transform.localPosition = Vector3.zero + new Vector3(Screen.width * 3, 0, 0);
        return LeanTween.moveLocalX(obj, 0, time).setDelay(delay).setEase(LeanTweenType.easeOutQuad);
    }

    /// <summary>
    /// Starts at 1.2 times size and bounces down to normal size over 0.5s.
    /// </summary>
    LTDescr ScaleIn(GameObject obj, float delay = 0f)
    {
        float time = 0.5f;
        float scale = 1.2f;

        LeanTween.cancel(obj);
        obj.transform.localScale = Vector3.one * scale;
        return LeanTween.scale(obj, Vector3.one, time).setDelay(delay).setEase(LeanTweenType.easeOutBounce);
    }

    /// <summary>
    /// The rank label is the text object's own name, not a computed number. A player row is drawn
    /// at 130% size in playerColor, its label is copied to the title and its index is kept in
    /// playerInx. A rank outside 1 to the array length throws.
    /// </summary>
    public void SetupLine(int rank, string targetName, int score, bool isPlayer = false)
    {
        var idx = rank - 1;
        var cSize = isPlayer ? 130 : 100;
        var pColor = string.Empty;

        if (isPlayer)
        {
            pColor = string.Format(PlayerColorDisplayFormat, ColorUtility.ToHtmlStringRGBA(playerColor));
        }

        textArray[idx].text = string.Format(RankDisplayFormat, pColor, cSize, textArray[idx].name, targetName);
        textScores[idx].text = string.Format(ScoreDisplayFormat, pColor, cSize, score);

        if (isPlayer)
        {
            textTitle.text = textArray[idx].name;
            playerInx = idx;
        }
    }

    void ClearLine(int rank)
    {
        var idx = rank - 1;
        textArray[idx].text = "";
        textScores[idx].text = "";
    }

    /// <summary>
    /// Both click handlers are no-ops during the entry animation or when no callback is set.
    /// </summary>
    public void OnClickNextGame()
    {
        if (!canControl)
        {
            return;
        }

        if (CallBackNextGame != null)
        {
            CallBackNextGame();
        }
    }

    public void OnClickNoThanks()
    {
        if (!canControl)
        {
            return;
        }

        if (CallBackNoThanks != null)
        {
            CallBackNoThanks();
        }
    }
}
