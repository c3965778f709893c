/*
 * Builds and drives a physics tail made of hinge joints. Awake clones naka nine times into hidden,
 * kinematic segments with progressively tighter angle limits. SetTail only records a requested
 * length, and OnUpdate applies it through UpdateTail once the body's parent is nearly unrotated.
 * UpdateTail chains the active segments from the body and hangs naka and saki on the last one.
 * CutoffTail finds where a hit at a point would cut the tail, and SetColor applies one colour to
 * the model and every segment.
 */
using UnityEngine;

public class TailHandler : MonoBehaviour
{
    [SerializeField]
    Rigidbody body = null;
    [SerializeField]
    HingeJoint naka = null;
    [SerializeField]
    HingeJoint saki = null;
    [SerializeField]
    GameObject parentTail = null;

    [Header("Compose")]
    [SerializeField]
    ComposeHandler compose = null;

    [Header("Parent")]
    [SerializeField]
    GameObject objBody = null;
    [SerializeField]
    GameObject objTail = null;
    [SerializeField]
    GameObject objExt = null;

    HingeJoint[] nakaArray;
    Rigidbody[] rigidArray;

    Rigidbody rigidMain;
    Rigidbody rigidNaka;
    Rigidbody rigidSaki;

    Vector3 baseAnchor = Vector3.zero;

    const int MaxTail = 9;

    /// <summary>
    /// newTail is the requested length, nowTail the one applied by UpdateTail; length 1 means no
    /// extra segments.
    /// </summary>
    int newTail = 1;
    int nowTail = 1;

    public int NowTail { get { return nowTail; } }

    bool doneColorSetup = false;

    bool doUpdateTail = false;
    /// <summary>
    /// True while a requested length is waiting for OnUpdate to apply it.
    /// </summary>
    public bool IsLock { get { return doUpdateTail; } }

    /// <summary>
    /// Shifts the anchor 0.2 back along local forward for whichever joint attaches directly to the
    /// body.
    /// </summary>
    const float StartAnchorOffset = -0.2f;

    [Header("Collider")]
    [SerializeField]
    GameObject objTailCollider;

    /// <summary>
    /// Captured in Awake as the base that SyncCollider adjusts.
    /// </summary>
    Vector3 posTail;
    Vector3 scaleTail;

    PlayerManager pm;

    void Awake ()
    {
        if(body == null)
        {
            Debug.LogErrorFormat("body is null.");
        }
        
        if (naka == null)
        {
            Debug.LogErrorFormat("naka is null.");
        }

        if (saki == null)
        {
            Debug.LogErrorFormat("saki is null.");
        }

        if(compose == null)
        {
            Debug.LogErrorFormat("compose is null.");
        }

        if(parentTail==null)
        {
            Debug.LogErrorFormat("parentTail is null.");
        }

        if (objTailCollider == null)
        {
            Debug.LogErrorFormat("objTailCollider is null.");
        }

        if (objBody == null)
        {
            Debug.LogErrorFormat("objBody is null.");
        }

        if (objTail == null)
        {
            Debug.LogErrorFormat("objTail is null.");
        }

        if (objExt == null)
        {
            Debug.LogErrorFormat("objExt is null.");
        }

        rigidMain = GetComponent<Rigidbody>();
        rigidNaka = naka.transform.GetComponent<Rigidbody>();
        rigidSaki = saki.transform.GetComponent<Rigidbody>();
        // The unmodified anchor, restored on every joint each time UpdateTail runs.
        baseAnchor = naka.connectedAnchor;

        posTail = objTailCollider.transform.localPosition;
        scaleTail = objTailCollider.transform.localScale;

        InstantiateUnit();
    }

    void InstantiateUnit ()
    {
        // Each clone's hinge limits are scaled by 0.1 for the first, then 0.8^i, so clone 1 gets
        // 0.8 and clone 2 0.64. The first segment is therefore the stiffest.
        nakaArray = new HingeJoint[MaxTail];
        rigidArray = new Rigidbody[MaxTail];

        naka.gameObject.SetActive(true);
        saki.gameObject.SetActive(true);

        float scaleBase = 0.8f;
        float firstScale = 0.1f;

        for (int i = 0; i < MaxTail; i++)
        {
            var baseObj = Instantiate(naka.gameObject, parentTail.transform);
            baseObj.SetActive(false);
            baseObj.name = "Tail" + (i + 1);
            nakaArray[i] = baseObj.GetComponent<HingeJoint>();
            rigidArray[i] = baseObj.GetComponent<Rigidbody>();
            rigidArray[i].isKinematic = true;
            var editLimt = nakaArray[i].limits;
            float scale = (i == 0) ? firstScale : Mathf.Pow(scaleBase, i);
            editLimt.max *= scale;
            editLimt.min *= scale;
            nakaArray[i].limits = editLimt;
        }
    }

    /// <summary>
    /// Requests length 1 through SetTail, so the reset tail is only rebuilt on a later OnUpdate.
    /// </summary>
    public void Initialize(int target = 0)
    {
        compose.Setup((PlayerData.ModelID)target);

        LeanTween.cancel(body.gameObject);
        body.transform.localScale = Vector3.one;

        ShowModel(true);

        doUpdateTail = false;
        SetTail();
    }

    /// <summary>
    /// For radius 1.5, height is 1, the collider sits at z = -1.0 and is 1 deep; for radius 0.5 its
    /// depth becomes 0.
    /// </summary>
    public void SyncCollider(float radius)
    {
        var height = radius - 0.5f;

        objTailCollider.transform.localPosition = new Vector3(
            posTail.x,
            posTail.y,
            -0.5f - (height * 0.5f)
            );

        objTailCollider.transform.localScale = new Vector3(
            scaleTail.x,
            scaleTail.y,
            height
            );
    }

    /// <summary>
    /// Resets to scale one before pulsing to ScaleFactor and back once, so overlapping pulses do
    /// not compound.
    /// </summary>
    void TriggerEffectScale()
    {
        var target = body.gameObject;
        var pm = Singleton<GameManager>.Instance.pm;
        var time = pm.ScaleTime;
        var scale = pm.ScaleFactor;
        var eType = pm.ScaleEaseType;

        LeanTween.cancel(target);
        target.transform.localScale = Vector3.one;

        LeanTween
            .scale(target, Vector3.one * scale, time)
            .setEase(eType)
            .setLoopPingPong(1);
    }

    public void ShowModel(bool show)
    {
        objBody.SetActive(show);
        objTail.SetActive(show);
        objExt.SetActive(show);
    }

    /// <summary>
    /// Runs once unless forced. The property block sets _Color per renderer, and every cloned
    /// segment receives it whether active or not.
    /// </summary>
    public void SetColor (Color target, bool isForce = false)
    {
        if (doneColorSetup && !isForce) return;

        doneColorSetup = true;

        var block = new MaterialPropertyBlock();

        block.SetColor("_Color", target);

        compose.SetMaterialPropertyBlock(block);

        for (int i = 0; i < MaxTail; i++)
        {
            nakaArray[i].GetComponentInChildren<Renderer>().SetPropertyBlock(block);
        }
    }

    /// <summary>
    /// Scans from the last segment back to the first and overwrites on each hit, so the hit closest
    /// to the body wins. If segment indexes 2 and 4 are both within the radius, the result is 3.
    /// With no hit the current length is returned.
    /// </summary>
    public int CutoffTail (Vector3 from, float radius)
    {
        if(nowTail == 1)
        {
            return nowTail;
        }

        // A local, so a length change that is still pending keeps its level.
        int cutTail = nowTail;
        Joint target = null;
        for (int i = (MaxTail - 1); i >= 0; i--)
        {
            target = nakaArray[i];
            if (target.gameObject.activeSelf && Vector3.Distance(from, target.transform.position) < radius)
            {
                cutTail = i + 1;
            }
        }

        return cutTail;
    }

    /// <summary>
    /// Pulses only when the level is above 1 and not below the pending length. For example, with
    /// newTail at 3, level 3 pulses and level 2 does not.
    /// </summary>
    public void SetTail(int level = 1)
    {
        if(level > 1)
        {
            if(level >= newTail)
            {
                TriggerEffectScale();
            }
        }

        doUpdateTail = true;
        newTail = level;
    }

    /// <summary>
    /// Level n activates segments 0 to n-2, so level 1 shows none. Every segment is first reset and
    /// disconnected so no stale links remain. Inactive segments go kinematic. At level 3, segment 0
    /// hangs on the body, segment 1 on segment 0, naka on segment 1 and saki on naka.
    /// </summary>
    public void UpdateTail(int level = 1)
    {
        nowTail = level;

        bool show = false;

        var target = body;
        var isConnectable = false;

        for (int i = 0; i < MaxTail; i++)
        {
            show = (level >= (i + 2));
            var tail = nakaArray[i];
            tail.gameObject.SetActive(show);
            tail.transform.localRotation = Quaternion.identity;
            tail.connectedBody = null;
            tail.connectedAnchor = baseAnchor;
            rigidArray[i].isKinematic = !show;

            if (show)
            {
                isConnectable = true;
                nakaArray[i].connectedBody = target;
                if (i == 0)
                {
                    nakaArray[i].connectedAnchor = baseAnchor + Vector3.forward * StartAnchorOffset;
                }
                target = rigidArray[i];
            }
        }

        naka.transform.localRotation = Quaternion.identity;
        saki.transform.localRotation = Quaternion.identity;
        naka.gameObject.SetActive(true);
        saki.gameObject.SetActive(true);

        naka.connectedBody = target;
        saki.connectedBody = rigidNaka;
        naka.connectedAnchor = baseAnchor;

        // With no active segment, naka attaches straight to the body and so takes the offset
        // anchor.
        if (!isConnectable)
        {
            naka.connectedAnchor = baseAnchor + Vector3.forward * StartAnchorOffset;
        }
    }

    public void OnUpdate()
    {
        if (doUpdateTail)
        {
            // 角度がほぼ0になった時に反映する
            if (body.transform.parent.localEulerAngles.magnitude < 0.1f)
            {
                doUpdateTail = false;
                UpdateTail(newTail);
            }
        }
    }
}
