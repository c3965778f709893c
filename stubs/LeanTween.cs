// Stand-in for the LeanTween tweening library: tweens and sequences run by a hidden updater script; not LeanTween's code.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType { notUsed, linear, easeInQuad, easeOutQuad, easeOutCubic, easeOutSine, easeInExpo, easeOutExpo, easeOutBack, easeOutElastic, easeOutBounce }

/// <summary>One tween: it reads its start value when it starts and ends exactly on its target.</summary>
public class LTDescr
{
    internal GameObject target;
    internal Func<Vector3> read;
    internal Action<Vector3> write;
    internal Vector3 from, to;
    internal bool fixedFrom, begun, held, finished, cancelled;
    internal float time, delay, elapsed;
    internal int pingPongLoops;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal Action<float> onUpdate;
    internal Action onComplete;

    public LTDescr setEase(LeanTweenType easeType) { ease = easeType; return this; }
    public LTDescr setDelay(float seconds) { delay = seconds; return this; }
    public LTDescr setOnUpdate(Action<float> action) { onUpdate = action; return this; }
    public LTDescr setOnComplete(Action action) { onComplete = action; return this; }
    /// <summary>Each loop goes to the target and back, so the tween ends where it began.</summary>
    public LTDescr setLoopPingPong(int loops) { pingPongLoops = loops; return this; }

    internal void Tick(float dt)
    {
        elapsed += dt;
        if (elapsed < delay) return;
        if (!begun)
        {
            begun = true;
            if (!fixedFrom) from = read();
        }
        float run = elapsed - delay;
        int legs = pingPongLoops > 0 ? pingPongLoops * 2 : 1;
        bool end = run >= time * legs;
        float t;
        if (end) t = legs % 2 == 0 ? 0f : 1f;
        else
        {
            float leg = run / time;
            int whole = (int)leg;
            t = whole % 2 == 0 ? leg - whole : 1f - (leg - whole);
        }
        Vector3 v = from + (to - from) * Ease(ease, t);
        write(v);
        onUpdate?.Invoke(v.x);
        if (end)
        {
            finished = true;
            onComplete?.Invoke();
        }
    }

    static float Ease(LeanTweenType type, float t)
    {
        if (t <= 0f) return 0f;
        if (t >= 1f) return 1f;
        float u = 1f - t;
        switch (type)
        {
            case LeanTweenType.easeInQuad: return t * t;
            case LeanTweenType.easeOutQuad: return 1f - u * u;
            case LeanTweenType.easeOutCubic: return 1f - u * u * u;
            case LeanTweenType.easeOutSine: return Mathf.Sin(t * Mathf.PI * 0.5f);
            case LeanTweenType.easeInExpo: return Mathf.Pow(2f, 10f * t - 10f);
            case LeanTweenType.easeOutExpo: return 1f - Mathf.Pow(2f, -10f * t);
            case LeanTweenType.easeOutBack:
                {
                    const float c1 = 1.70158f, c3 = c1 + 1f;
                    return 1f + c3 * Mathf.Pow(t - 1f, 3) + c1 * Mathf.Pow(t - 1f, 2);
                }
            case LeanTweenType.easeOutElastic: return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * 10f - 0.75f) * (2f * Mathf.PI / 3f)) + 1f;
            case LeanTweenType.easeOutBounce:
                {
                    const float n1 = 7.5625f, d1 = 2.75f;
                    if (t < 1f / d1) return n1 * t * t;
                    if (t < 2f / d1) { t -= 1.5f / d1; return n1 * t * t + 0.75f; }
                    if (t < 2.5f / d1) { t -= 2.25f / d1; return n1 * t * t + 0.9375f; }
                    t -= 2.625f / d1;
                    return n1 * t * t + 0.984375f;
                }
            default: return t;
        }
    }
}

/// <summary>Steps run in turn: an action at once, a wait for its seconds, a tween from its start to its end.</summary>
public class LTSeq
{
    readonly List<object> steps = new List<object>();
    int index;
    float waited;

    public LTSeq append(Action callback) { return Add(callback); }
    public LTSeq append(float delay) { return Add(delay); }
    public LTSeq append(LTDescr tween)
    {
        tween.held = true;
        return Add(tween);
    }

    LTSeq Add(object step)
    {
        steps.Add(step);
        LeanTween.Track(this);
        return this;
    }

    /// <summary>Drops the steps not yet run; a tween that never got its turn is dropped with them.</summary>
    public LTSeq reset()
    {
        foreach (var s in steps)
        {
            if (s is LTDescr d && d.held) d.cancelled = true;
        }
        steps.Clear();
        index = 0;
        waited = 0;
        return this;
    }

    internal bool Done { get { return index >= steps.Count; } }

    internal void Advance(float dt)
    {
        float budget = dt;
        while (index < steps.Count)
        {
            var s = steps[index];
            if (s is Action action)
            {
                index++;
                action();
                continue;
            }
            if (s is float wait)
            {
                waited += budget;
                budget = 0;
                if (waited + 1e-5f < wait) return;
                budget = waited - wait;
                waited = 0;
                index++;
                continue;
            }
            var tween = (LTDescr)s;
            tween.held = false;
            if (!tween.finished && !tween.cancelled) return;
            index++;
        }
    }
}

public static class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();
    static readonly List<LTSeq> sequences = new List<LTSeq>();
    static LeanTweenUpdater updater;

    static LTDescr Add(GameObject target, Func<Vector3> read, Action<Vector3> write, Vector3 to, float time)
    {
        EnsureUpdater();
        var d = new LTDescr { target = target, read = read, write = write, to = to, time = time };
        tweens.Add(d);
        return d;
    }

    static void EnsureUpdater()
    {
        if (updater == null) updater = new GameObject("~LeanTween").AddComponent<LeanTweenUpdater>();
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        return Add(gameObject, () => gameObject.transform.localScale, v => gameObject.transform.localScale = v, to, time);
    }

    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        var d = Add(gameObject, null, v => { }, new Vector3(to, 0, 0), time);
        d.from = new Vector3(from, 0, 0);
        d.fixedFrom = true;
        return d;
    }

    public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
    {
        var t = gameObject.transform;
        return Add(gameObject, () => new Vector3(t.localPosition.x, 0, 0), v => t.localPosition = new Vector3(v.x, t.localPosition.y, t.localPosition.z), new Vector3(to, 0, 0), time);
    }

    public static LTDescr move(RectTransform rectTransform, Vector3 to, float time)
    {
        return Add(rectTransform.gameObject, () => rectTransform.anchoredPosition, v => rectTransform.anchoredPosition = v, to, time);
    }

    /// <summary>Stops the object's tweens without their onComplete.</summary>
    public static void cancel(GameObject gameObject)
    {
        foreach (var d in tweens) if (d.target == gameObject) d.cancelled = true;
    }

    public static void cancel(RectTransform rectTransform) { cancel(rectTransform.gameObject); }

    public static LTSeq sequence(bool initSequence = true)
    {
        EnsureUpdater();
        var s = new LTSeq();
        sequences.Add(s);
        return s;
    }

    internal static void Track(LTSeq seq)
    {
        if (!sequences.Contains(seq)) sequences.Add(seq);
    }

    internal static void Clear()
    {
        tweens.Clear();
        sequences.Clear();
        updater = null;
    }

    internal static void Update(float dt)
    {
        foreach (var s in sequences.ToArray()) s.Advance(dt);
        sequences.RemoveAll(s => s.Done);
        foreach (var d in tweens.ToArray())
        {
            if (!d.held && !d.cancelled && !d.finished && d.target != null) d.Tick(dt);
        }
        tweens.RemoveAll(d => d.finished || d.cancelled || d.target == null);
    }
}

/// <summary>The hidden script whose Update moves every tween one frame on.</summary>
class LeanTweenUpdater : MonoBehaviour
{
    void Update() { LeanTween.Update(Time.deltaTime); }
}
