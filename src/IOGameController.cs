/*
 * Drives a player from mouse or touch drag input. A press places on-screen markers, holding moves
 * the player toward the current pointer as seen from the anchored start point, and release
 * triggers an attack. Each frame, OnUpdate runs the base update and shows the arrow only while on
 * stage. It then skips input during the ready phase, or otherwise runs InputHandle, which places
 * UI markers through the game UI's screen-to-world conversion and turns the player through
 * RotateHandle. Drag duration and attack count are added to the game manager's record.
 */
using UnityEngine;
public class IOGameController :PlayerController
{
    //Setting Editor
    [Header("UI Canvas Object")]
    [SerializeField]
    private GameObject objOrigin=null;
    [SerializeField]
    private GameObject objTouch = null;
    [SerializeField]
    private GameObject objTarget = null;
    [Header("Config")]
    [SerializeField]
    private GameObject objArrow = null;//配置物
    [SerializeField]
    private float extraSpeed = 1;//追加移動スピード

    //Debug Information
    [Header("Debug")]
    [SerializeField]
    private Vector3 dir = new Vector3();//方向
    /// <summary>
    /// Screen position where the current drag began; the target marker stays pinned here while the
    /// button is held.
    /// </summary>
    private Vector3 startPos = new Vector3();
    private Vector3 nowPos = new Vector3();
    /// <summary>
    /// True while the button is held past its press frame; cleared on release and by Initialize.
    /// </summary>
    private bool isTouch = false;
    /// <summary>
    /// True only on the first held frame after isTouch was false, so the drag anchor is reset once
    /// per press.
    /// </summary>
    private bool isFirst = false;


    protected override void Awake()
    {
        //UnityObject CheckError
        base.Awake();
        // Missing references are only logged; execution continues.
        if(objOrigin == null)
        {
            Debug.LogErrorFormat("objOrigin is null.");
        }
        if(objTouch == null)
        {
            Debug.LogErrorFormat("objTouch is null.");
        }
        if(objTarget == null)
        {
            Debug.LogErrorFormat("objTarget is null.");
        }
        if(objArrow == null)
        {
            Debug.LogErrorFormat("objArrow is null.");
        }
    }

    public override void Initialize(Color target,bool show = true)
    {
        isTouch = false;
        // Resets input so a button still held across a restart reads as released.
        Input.ResetInputAxes();
        base.Initialize(target, true);
    }
    public override void OnUpdate()
    {
        base.OnUpdate();

        objArrow.gameObject.SetActive(Data.OnStage);
        //準備フェイズなら処理しない
        if(gm.IsReadyGo) return;

        //InputHandler
        InputHandle();
        if(isTouch)
        {
            // Accumulates seconds spent dragging into the game record.
            gm.Record.DragTime += Time.deltaTime;
        }
    }
    private  void RotateHandle(GameObject from,GameObject to,GameObject target)
    {
        // Caps the turn per frame: the agent's angular speed in degrees per second, converted to
        // radians and scaled by frame time. For example, 120 deg/s at 0.02 s allows about 0.042
        // rad.
        float maxSpeed = agent.angularSpeed*Mathf.Deg2Rad*Time.deltaTime;
        var posA = to.transform.position - from.transform.position;
        // A pointer exactly on the source marker gives no direction, so the rotation is left
        // unchanged.
        if(posA.magnitude <= 0) return;
        Vector3 next = Vector3.RotateTowards(from.transform.forward,posA,maxSpeed,0);
        Vector3 forward = new Vector3(next.x,0,next.y);
        dir = forward;
        target.transform.rotation = Quaternion.LookRotation(forward);
    }
    private void InputHandle()
    {
        // The down and up branches return early, so the held branch never runs on the press frame,
        // and the first held frame after it takes the isFirst path.
        if(Input.GetMouseButtonDown(0))
        {
            nowPos = Input.mousePosition;
            startPos = nowPos;
            SetTouch(nowPos);
            SetTarget(nowPos);
            RotateHandle(objOrigin,objTouch,this.gameObject);
            return;
        }
        if(Input.GetMouseButtonUp(0))
        {
            isTouch = false;
            Attack();
            gm.Record.AttackTimes++;
            return;
        }
        if(Input.GetMouseButton(0))
        {
            // isFirst is true only when the previous frame ended with isTouch false.
            isFirst = !isTouch;
            isTouch = true;

            if(isFirst)
            {
                startPos = Input.mousePosition;
                SetTarget(startPos);
            }
            else
            {
                SetTarget(startPos);
                SetTouch(Input.mousePosition);
                RotateHandle(objTarget,objTouch,this.gameObject);
                // Sets horizontal speed along the facing direction but keeps the current vertical
                // velocity, so falling is not overwritten.
                if(OnGround)
                {
                    var rigidVec = rigid.velocity;
                    var yVec = new Vector3(0,rigidVec.y,0);
                    ApplyVelocity(transform.forward*agent.speed*extraSpeed + yVec);
                }
            }
            nowPos = Input.mousePosition;
        }
    }
    private void SetTouch(Vector3 pos)
    {
        objTouch.transform.position = gm.gameUI.ScreenPointToWorldPointInRectangle(pos);
    }
    private void SetTarget(Vector3 pos)
    {
        objTarget.transform.position = gm.gameUI.ScreenPointToWorldPointInRectangle(pos);
    }

}
