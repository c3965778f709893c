/*
 * Plays particle effects for the game: fixed pools of drop effects for players and items, built
 * once in Awake as disabled copies under their parents, plus single confetti and smoke systems
 * that emit bursts at a position converted by the game UI. EffectDrop reuses the first inactive
 * copy of the chosen pool, and ClearDrops, run from Initialize, clears and disables every copy.
 * Initialize must run before EffectPaper or EffectSmoke, which read the GameManager it fetches.
 */
using UnityEngine;

// エフェクト処理.
public class EffectManager : MonoBehaviour
{
    // 最大数.
    [SerializeField]
    private int DropPlayerMax = 5;

    [Header("Player Drops")]
    [SerializeField]
    // 落下パーティクル.
    private ParticleSystem dropPlayer = null;

    [SerializeField]
    // プレイヤーの親.
    private GameObject parentDropPlayer = null;

    // 最大数.
    [SerializeField]
    private int DropItemMax = 5;

    [Header("Item Drops")]
    [SerializeField]
    // 落下パーティクル.
    private ParticleSystem dropItem = null;

    [SerializeField]
    // 食材アイテムの親.
    private GameObject parentDropItem = null;

    [Header("Paper")]
    [SerializeField]
    // 紙吹雪用.
    private ParticleSystem paper = null;

    [SerializeField]
    private int paperEmitMin = 250;
    [SerializeField]
    private int paperEmitMax = 300;

    [Header("Smoke")]
    [SerializeField]
    // 地面消滅.
    private ParticleSystem smoke = null;

    [SerializeField]
    private int smokeEmit = 15;


    private GameManager gm;


    // 起動確認.
    private void Awake()
    {
        if (dropPlayer == null)
        {
            Debug.LogErrorFormat("dropPlayer is null.");
        }
        if (dropItem == null)
        {
            Debug.LogErrorFormat("dropItem is null.");
        }
        if (parentDropPlayer == null)
        {
            Debug.LogErrorFormat("parentDropPlayer is null.");
        }
        if (parentDropItem == null)
        {
            Debug.LogErrorFormat("parentDropItem is null.");
        }
        if (paper == null)
        {
            Debug.LogErrorFormat("paper is null.");
        }
        if (smoke == null)
        {
            Debug.LogErrorFormat("smoke is null.");
        }

        InstantiateDrops();

    }

    // 生成と初期化.
    private void InstantiateDrops()
    {
        // The template is disabled first so it stays out of play, and each copy is disabled and
        // numbered, e.g. EffectPlayerDrop1 to EffectPlayerDrop5 for a maximum of 5.
        dropPlayer.gameObject.SetActive(false);
        for (int i = 0; i < DropPlayerMax; i++)
        {
            var _child = Instantiate(dropPlayer, parentDropPlayer.transform);
            _child.gameObject.SetActive(false);
            _child.transform.name = "EffectPlayerDrop" + (i + 1);
        }

        dropItem.gameObject.SetActive(false);
        for (int i = 0; i < DropItemMax; i++)
        {
            var _child = Instantiate(dropItem, parentDropItem.transform);
            _child.gameObject.SetActive(false);
            _child.transform.name = "EffectItemDrop" + (i + 1);
        }
    }

    // 落下エフェクトをクリア.
    private void ClearDrops()
    {
        // プレイヤー落下落下エフェクト.
        for (int i = 0; i < parentDropPlayer.transform.childCount; i++)
        {
            var _child = parentDropPlayer.transform.GetChild(i).gameObject;
            if (_child == null)
            {
                continue;
            }

            var _particle = _child.GetComponent<ParticleSystem>();
            if (_particle != null)
            {
                _particle.Clear();
            }

            // Disabling returns the copy to the pool that EffectDrop searches.
            _child.gameObject.SetActive(false);
        }

        // アイテム落下エフェクト.
        for (int i = 0; i < parentDropItem.transform.childCount; i++)
        {
            var _child = parentDropItem.transform.GetChild(i).gameObject;
            if (_child == null)
            {
                continue;
            }

            var _particle = _child.GetComponent<ParticleSystem>();
            if (_particle != null)
            {
                _particle.Clear();
            }

            _child.gameObject.SetActive(false);
        }
    }

    // 初期化.
    public void Initialize()
    {
        gm = Singleton<GameManager>.Instance;

        ClearDrops();

        paper.Clear();
        smoke.Clear();
    }

    // 落下エフェクト.
    public void EffectDrop(Vector3 worldPos, bool isPlayer = true)
    {
        // isPlayer false, as BombHandler passes for a fallen bomb, draws from the item pool.
        GameObject _setParent = isPlayer ? parentDropPlayer : parentDropItem;

        // 空いているエフェクトを探す.
        for (int i = 0; i < _setParent.transform.childCount; i++)
        {
            var _child = _setParent.transform.GetChild(i).gameObject;
            if (_child == null)
            {
                continue;
            }
            // The first inactive copy is moved, enabled and played, and the loop stops; when every
            // copy is active the call plays nothing, so at most the pool size play together.
            if (!_child.activeSelf)
            {
                var _particle = _child.GetComponent<ParticleSystem>();
                _particle.transform.position = worldPos;
                _particle.gameObject.SetActive(true);
                _particle.Play();
                break;
            }
        }
    }

    // 紙吹雪.
    public void EffectPaper(Vector3 worldPos)
    {
        // Random.Range with int arguments excludes the maximum, so 250 and 300 give 250 to 299
        // pieces.
        int _numOfEmit = Random.Range(paperEmitMin, paperEmitMax);

        // UVを考慮して補正.
        paper.transform.position = gm.gameUI.GetEffectPos(worldPos);

        // 射出.
        paper.Emit(_numOfEmit);
    }

    // 範囲外に落としたとき.
    public void EffectSmoke(Vector3 worldPos)
    {
        // UVを考慮して補正.
        smoke.transform.position = gm.gameUI.GetEffectPos(worldPos);

        // 射出.
        smoke.Emit(smokeEmit);
    }
}
