/*
 * Shows a side popup listing kill or combo names. AddKillName and AddComboName arm delayTimer, and
 * OnUpdate, called from outside each frame, counts it down. When it expires, DisplayContent writes
 * the text and clears both buffers. It then starts DoEntry, which sizes the panel to the text
 * after a frame, slides it in, holds it and slides it out. If any kill was added when the timer
 * fires, kills are shown instead of combos.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Text;

public class SidePopupHandler : MonoBehaviour
{
    [SerializeField]
	TextMeshProUGUI textSide = null;
    RectTransform rectText;
	[SerializeField]
	RectTransform rectBase = null;

    LTSeq seq;
    int comboCount = 0;

    [SerializeField]
	Vector2 extraBound = Vector2.zero;
	[SerializeField]
	Vector2 offsetImage = Vector2.zero;
	[SerializeField]
	Vector2 offsetText = Vector2.zero;

	[SerializeField]
	LeanTweenType entryEaseType = LeanTweenType.easeOutElastic;
	[SerializeField]
	LeanTweenType outEaseType = LeanTweenType.easeInExpo;
	[SerializeField]
	float displayTime = 2.0f;
	[SerializeField]
	float easeTime = 1.0f;

    [SerializeField]
    float DelayToDisplayTime = 1.0f;

    [SerializeField]
    string KillDisplayFormat = "<color=#ff0000>KILL!<color=#ffffff>";
    [SerializeField]
    string ComboDisplayFormat = "<size=130%><color=yellow>{0}<size=100%>HIT COMBO!<color=#ffffff>{1}";

    StringBuilder kills = new StringBuilder();
    StringBuilder combos = new StringBuilder();

    bool doKills = false;
    bool isDisPlay = false;
    bool isDisPlayKills = false;

	void Awake()
	{
        rectText = textSide.GetComponent<RectTransform>();
	}

    public void Initialize()
    {
        doKills = false;
        isDisPlay = false;
        isDisPlayKills = false;
        delayTimer = -1f;
        kills.Clear();
        combos.Clear();
        comboCount = 0;

        if (seq != null)
        {
            seq.reset();
        }

        StopCoroutine("DoEntry");

        rectBase.gameObject.SetActive(false);
    }

    /// <summary>
    /// A value of -1 or less means no popup is pending.
    /// </summary>
    float delayTimer = -1f;

    public void OnUpdate()
    {
        if (delayTimer > 0)
        {
            delayTimer -= Time.deltaTime;

            if (delayTimer <= 0)
            {
                DisplayContent(doKills);
                doKills = false;
            }
        }
    }

    /// <summary>
    /// Ignored while a popup is showing, and the first name is preceded by a blank line. A name
    /// found anywhere in the text so far, even inside a longer name, is skipped. The timer is armed
    /// only from the second distinct name, and each later name restarts it.
    /// </summary>
    public void AddComboName(string target)
    {
        if (isDisPlay) return;

        if (comboCount == 0)
        {
            combos.AppendLine();
        }

        if (combos.ToString().Contains(target))
        {
            return;
        }

        comboCount++;

        if (comboCount >= 2)
        {
            delayTimer = DelayToDisplayTime;
        }

        combos.AppendLine(target);
    }

	/// <summary>
	/// The header is written once per batch, and each call restarts the delay, so names arriving
	/// within DelayToDisplayTime of each other share one popup.
	/// </summary>
	public void AddKillName(string target)
    {
        if (!doKills)
        {
            kills.AppendLine(KillDisplayFormat);
        }

        doKills = true;

        delayTimer = DelayToDisplayTime;

        kills.AppendLine(target);
    }

    /// <summary>
    /// Stops the previous sequence and coroutine so the new popup replaces any one on screen. Both
    /// buffers are cleared, so combos still pending are dropped when kills are shown.
    /// </summary>
    void DisplayContent(bool isKills)
    {
        if (seq != null)
        {
            seq.reset();
        }

        StopCoroutine("DoEntry");

        textSide.text = isKills ? kills.ToString() : string.Format(ComboDisplayFormat, comboCount, combos.ToString());

        kills.Clear();
        combos.Clear();
        comboCount = 0;

        // Started by name, as StopCoroutine("DoEntry") stops only a coroutine started that way.
        StartCoroutine("DoEntry", isKills);
    }

    /// <summary>
    /// Waits to the end of the frame so the text's sizeDelta reflects the new content before the
    /// panel is sized from it. For a 200×50 panel, vIn is (100, -25) and vOut is (-100, -25) plus
    /// offsetImage, a move of one full width.
    /// </summary>
    IEnumerator DoEntry(bool isKills)
    {
        isDisPlay = true;
        isDisPlayKills = isKills;

        rectBase.gameObject.SetActive(true);

		rectText.ForceUpdateRectTransforms();

		yield return new WaitForEndOfFrame();

		rectText.anchoredPosition = new Vector2(rectText.sizeDelta.x * 0.5f, 0) + offsetText;
		rectBase.sizeDelta = rectText.sizeDelta + extraBound;
		Vector2 editSize = rectBase.sizeDelta;
		Vector2 vIn = new Vector2(editSize.x * 0.5f, editSize.y * -0.5f);
		Vector2 vOut = ((editSize * -0.5f) + offsetImage);

		LeanTween.cancel(rectBase);
		rectBase.anchoredPosition = vIn;

		seq = LeanTween.sequence(true);
		seq.append(LeanTween.move(rectBase, vOut, easeTime).setEase(entryEaseType));
        // The hold uses displayTime, while the exit slide is a fixed 0.5s.
        seq.append(displayTime);
		seq.append(LeanTween.move(rectBase, vIn, 0.5f).setEase(outEaseType));

		// ここに非表示にするメッセージを発行する
		seq.append(() =>
		{
            isDisPlay = false;
            isDisPlayKills = false;
            rectBase.gameObject.SetActive(false);
		});
    }
}
