/*
 * Runs one bomb from warning to blast: SpwarnBomb places the bomb and its ground warning area,
 * OnUpdate counts the timer down while the area blinks faster and its wipe shrinks, and Trigger
 * swells the bomb, then explodes it through ExplosionForce, which pushes players and reports hits
 * through the public callbacks. FixedUpdate keeps the area flat under the bomb. OnUpdate
 * deactivates the handler's GameObject about a second after the blast, or at once if the bomb
 * falls below the stage. Initialize must run first, as it fetches the GameManager.
 */
using UnityEngine;

// 爆弾処理.
public class BombHandler : MonoBehaviour
{
    [SerializeField]
    // 発動時間.
    private float triggerTime = 5.0f;
    /// <summary>
    /// speedUpTimeStart and speedUpTimeEnd are seconds left on the timer: the blink factor is 0
    /// above the start, 1 at or below the end, and ramps in between.
    /// </summary>
    [SerializeField]
    // 点滅エリア開始時間.
    private float speedUpTimeStart = 3.0f;
    [SerializeField]
    // 点滅エリア終了時間.
    private float speedUpTimeEnd = 1.0f;

    /// <summary>
    /// radius sets the OverlapSphere in ExplosionForce and, doubled, the size Awake gives the area
    /// particles, shock particles and area renderer, e.g. 5 gives 10, so the warning matches the
    /// blast.
    /// </summary>
    [Header("Explosion")]
    [SerializeField]
    // 爆発エリアの半径.
    private float radius = 5.0f;
    [SerializeField]
    // 爆発エリアの威力.
    private float power = 100.0f;
    [SerializeField]
    // 爆発の上方向補正.
    private float upFactor = 3f;

    [SerializeField]
    // 爆弾本体.
    private GameObject bomb = null;
    [SerializeField]
    // 警告エリア.
    private GameObject area = null;

    [SerializeField]
    // エリアパーティクル.
    private ParticleSystem psArea = null;
    [SerializeField]
    // ラインパーティクル.
    private ParticleSystem psLine = null;
    [SerializeField]
    // 爆発パーティクル.
    private ParticleSystem psBomb = null;
    [SerializeField]
    // 衝撃波パーティクル.
    private ParticleSystem psShock = null;
    [SerializeField]
    // エリア用.
    private Renderer rendererArea = null;

    [SerializeField]
    // 点滅の波.
    private AnimationCurve animBlinkFactor = null;

    // タイマー.
    private float timer = 0.0f;

    // 爆弾消去タイマー.
    private const float endingTime = 1.0f;
    /// <summary>
    /// endingTimer counts toward deactivation only while above 0; timer counts toward the blast
    /// while above 0, and Trigger sets it to -1 to stop that countdown.
    /// </summary>
    private float endingTimer = 0f;

    // 消去判定用.
    private const float outStageHeight = -5.0f;
    public bool OutStage()
    {
        return (bomb.transform.position.y <= outStageHeight);
    }

    // 肉アイテム用タグ.
    private const string TagNiku = "Item";

    // 爆弾用タグ.
    private const string TagBomb = "Bomb";

    // プレイヤーのタグ.
    private const string TagPlayer = "Player";

    // 部分破壊のためのフリップ量補正.
    private const float AngleFactor45 = 1f;

    /// <summary>
    /// Scales the extra sideways impulse given to players: power 100 adds 57.73 away from the blast
    /// center.
    /// </summary>
    private const float AngleFactor60 = 0.5773f;

    // 爆風が直撃した肉アイテムのコールバック.
    public System.Action<GameObject> CallBackOnHitNiku = null;

    // 爆風が直撃したボムアイテムのコールバック.
    public System.Action<GameObject> CallBackOnHitBomb = null;

    // 爆風が直撃したプレイヤーのコールバック.
    public System.Action<GameObject, Vector3, float> CallBackOnHitPlayer = null;

    private GameManager gm;

    // 起動確認.
    private void Awake()
    {
        if (bomb == null)
        {
            Debug.LogErrorFormat("bomb is null.");
        }
        if (area == null)
        {
            Debug.LogErrorFormat("area is null.");
        }
        if (psArea == null)
        {
            Debug.LogErrorFormat("psArea is null.");
        }
        if (psLine == null)
        {
            Debug.LogErrorFormat("psLine is null.");
        }
        if (psBomb == null)
        {
            Debug.LogErrorFormat("psBomb is null.");
        }
        if (psShock == null)
        {
            Debug.LogErrorFormat("psShock is null.");
        }

        psBomb.gameObject.SetActive(false);
        psLine.gameObject.SetActive(false);

        // エリアの大きさを設定.
        var _mainArea = psArea.main;
        _mainArea.startSize = radius * 2;

        var _mainShock = psShock.main;
        _mainShock.startSize = radius * 2;

        rendererArea.transform.localScale = Vector3.one * radius * 2;
    }

    // 初期化処理
    public void Initialize()
    {
        gm = Singleton<GameManager>.Instance;

        timer = 0;
        endingTimer = 0;

        // Cancelling stops a running Trigger swell from later firing its completion, and so the
        // explosion, after this reset.
        LeanTween.cancel(bomb.gameObject);
        bomb.SetActive(false);
        area.SetActive(false);
    }

    // 爆風と衝撃波を発生.
    private void ExplosionForce()
    {
        // Taken from the bomb, flattened to y 0 as the area is, since the area stops following a
        // bomb that has left the ground.
        Vector3 _bombPos = bomb.transform.position;
        Vector3 _center = new Vector3(_bombPos.x, 0, _bombPos.z);

        var _overlaps = Physics.OverlapSphere(_center, radius);
        foreach (var d in _overlaps)
        {
            Rigidbody _rigidbody = d.GetComponent<Rigidbody>();

            // Only colliders whose GameObject has a Rigidbody are handled, sorted by tag; items
            // and bombs get no force here, only their callback if one is set.
            if (_rigidbody != null)
            {
                if (_rigidbody.gameObject.CompareTag(TagNiku))
                {
                    if(CallBackOnHitNiku != null)
                    {
                        // 爆風が直撃した肉アイテムはコールバックがあれば.
                        CallBackOnHitNiku(_rigidbody.gameObject);
                    }
                }
                else if (_rigidbody.gameObject.CompareTag(TagBomb))
                {
                    // 爆風が直撃した爆弾アイテムはコールバックがあれば.
                    if (CallBackOnHitBomb != null)
                    {
                        // 爆風が直撃した爆弾アイテムはコールバックがあれば.
                        CallBackOnHitBomb(_rigidbody.gameObject);
                    }
                }
                else if (_rigidbody.gameObject.CompareTag(TagPlayer))
                {
                    // 衝撃波.
                    _rigidbody.AddExplosionForce(power, _center, radius, upFactor, ForceMode.Impulse);

                    // センターからのベクトル方向に補正をかける.
                    Vector3 _angleForce = (_rigidbody.transform.position - _center).normalized * power * AngleFactor60;

                    // 横成分にする.
                    var _horizontalForce = new Vector3(_angleForce.x, 0, _angleForce.z);

                    // 横ベクトルを足す.
                    _rigidbody.AddForce(_horizontalForce, ForceMode.Impulse);

                    // Besides the explosion impulse and the sideways push, which is zero for a
                    // player exactly at the center since normalized then gives zero, the callback
                    // receives the bomb's unflattened position and the radius.
                    if(CallBackOnHitPlayer != null)
                    {
                        // 爆風が直撃したプレイヤーがいる場合はコールバック.
                        CallBackOnHitPlayer(_rigidbody.gameObject, bomb.transform.position, radius);
                    }
                   
                }
            }
        }
    }

    // ワイプ処理.
    private void ClockWipeArea(float factor)
    {
        if (!rendererArea.gameObject.activeSelf)
        {
            return;
        }

        // OnUpdate passes the fraction of time left, e.g. 2.5 s of 5 gives 0.5; the clamp keeps it
        // within 0.0001 to 1.
        factor = Mathf.Clamp(factor, 0.0001f, 1);

        // A property block sets _Cutoff on this renderer only, leaving the shared material
        // unchanged.
        MaterialPropertyBlock _props = new MaterialPropertyBlock();

        _props.SetFloat("_Cutoff", factor);

        rendererArea.SetPropertyBlock(_props);
    }

    // 点滅処理.
    private void BlinkArea()
    {
        if (!psArea.gameObject.activeSelf)
        {
            return;
        }

        float _factor = 0;

        // With start 3 and end 1, timer 2 gives (3 - 2) / (3 - 1) = 0.5 and animBlinkFactor turns
        // that into the particles' simulation speed; timer 3 or more leaves the factor 0.
        if (timer <= speedUpTimeEnd)
        {
            _factor = 1;
        }
        else if (timer < speedUpTimeStart)
        {
            _factor = (speedUpTimeStart - timer) / (speedUpTimeStart - speedUpTimeEnd);
        }

        var _main = psArea.main;
        _main.simulationSpeed = animBlinkFactor.Evaluate(_factor);
    }

    //爆破演出.
    public void Trigger()
    {
        // -1 stops OnUpdate's countdown, so the timer cannot trigger again and the blink and wipe
        // freeze.
        timer = -1;

        float _tweenTime = 0.3f;

        Vector3 _endScale = Vector3.one * 1.5f;
        LeanTween.cancel(bomb.gameObject);

        bomb.transform.localScale = Vector3.one;
        LeanTween.scale(bomb.gameObject, _endScale, _tweenTime)
            .setEase(LeanTweenType.easeOutCubic)
            .setOnComplete(() => {

                // After the 0.3 s swell to scale 1.5, the bomb and warning visuals hide, the
                // explosion restarts from time zero, the one-second ending countdown starts, and
                // the force is applied last.
                bomb.SetActive(false);
                rendererArea.gameObject.SetActive(false);
                psArea.gameObject.SetActive(false);

                psBomb.gameObject.SetActive(true);
                psBomb.Simulate(0f, true, true);
                psBomb.Play(true);

                endingTimer = endingTime;

                // 爆風.
                ExplosionForce();

            });

        psLine.gameObject.SetActive(true);
        psLine.Simulate(0f, true, true);
        psLine.Play(true);
    }

    // 警告を用意.
    public void SpwarnBomb()
    {
        // GetSpwarnPoint(0) is read through the GameManager, so Initialize must have run.
        Vector3 _spwarnPos = gm.items.GetSpwarnPoint(0);
        SpwarnBomb(_spwarnPos);
    }
    // 警告を用意.
    public void SpwarnBomb(Vector3 pos)
    {
        // Undoes what Trigger and Initialize hid and resets the scale the swell left at 1.5, so
        // one handler can serve bomb after bomb.
        bomb.SetActive(true);
        area.SetActive(true);

        psArea.gameObject.SetActive(true);
        rendererArea.gameObject.SetActive(true);

        psLine.gameObject.SetActive(false);
        psBomb.gameObject.SetActive(false);

        LeanTween.cancel(bomb.gameObject);
        bomb.transform.localScale = Vector3.one;
        bomb.transform.position = pos;

        // エリアの位置を同期.
        SyncArea();

        BlinkArea();

        // Arming the timer starts OnUpdate's countdown; endingTimer 0 cancels any pending
        // deactivation.
        timer = triggerTime;
        endingTimer = 0;
    }

    // グラウンドの範囲外かチェック.
    private bool CheckGroundBounds(Vector3 worldPos)
    {
        // XとZの絶対値を取る.
        float x = Mathf.Abs(worldPos.x);
        // The ground is a square of half-width 15 around the origin, edges included: (14, 0, -15)
        // is inside, (16, 0, 3) outside.
        float z = Mathf.Abs(worldPos.z);

        // グラウンドの端までの距離.
        const float bounds = 15f;

        // 端までの距離分ないかどうか.
        return x <= bounds && z <= bounds;

    }

    // エリアを同期させる.
    private void SyncArea()
    {
        // Once hidden for leaving the bounds, the area stays hidden even if the bomb returns,
        // until SpwarnBomb enables it again.
        if (!area.activeSelf)
        {
            return;
        }

        Vector3 _bombPos = bomb.transform.position;

        // 高さを0にしたものを作る.
        Vector3 _areaPos = new Vector3(_bombPos.x, 0, _bombPos.z);

        // 外にいるかどうか判定.
        if (CheckGroundBounds(_areaPos))
        {
            // 内側なら位置を同期.
            area.transform.position = _areaPos;
        }
        else
        {
            // 外だったら非表示にする.
            area.SetActive(false);
        }
    }

    // 更新処理.
    public void OnUpdate()
    {
        if (timer > 0)
        {
            // 点滅表現.
            BlinkArea();

            // ワイプ表現.
            float t = timer / triggerTime;
            ClockWipeArea(t);

            timer -= Time.deltaTime;

            if (timer <= 0)
            {
                Trigger();
            }
        }

        // A fallen bomb plays an item drop effect and sets endingTimer to this frame's deltaTime,
        // which the block below brings to 0, so the handler deactivates in this same call.
        if (OutStage())
        {
            gm.effects.EffectDrop(bomb.transform.position, false);
            // 次は爆発させない.
            endingTimer = Time.deltaTime;
        }

        // Trigger's completion starts this at 1 s, so the handler deactivates about a second after
        // the blast.
        if (endingTimer > 0)
        {
            endingTimer -= Time.deltaTime;

            if (endingTimer <= 0)
            {
                // 終了.
                gameObject.SetActive(false);
            }
        }
    }

    // 物理更新で値を変化させもの.
    private void FixedUpdate()
    {
        // エリアを地面限定にする.
        if (bomb.activeSelf)
        {
            // Keeps the area under a bomb moved by physics, once per physics step.
            SyncArea();
        }
    }
}
