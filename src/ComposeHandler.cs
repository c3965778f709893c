/*
 * Builds a player model from three sets of part variants, each set being the children of one
 * parent object. Setup hides every child, then uses the model ID as an index into the body, naka
 * and saki tables to pick one child per set, enables it and centers it on its parent.
 * SetMaterialPropertyBlock applies one property block to every renderer in all three sets.
 */
using UnityEngine;

public class ComposeHandler : MonoBehaviour
{
    [SerializeField]
    private GameObject bodyParent = null;
    [SerializeField]
    private GameObject nakaParent = null;
    [SerializeField]
    private GameObject sakiParent = null;

    [Header("Config")]

    [SerializeField]
    private int[] bodyTable = default;
    

    [SerializeField]
    private int[] nakeTable = default;
  

    [SerializeField]
    private int[] sakiTable = default;

    [Header("Target")]

    [SerializeField]
    // 切り替えた後の状態.
    private PlayerData.ModelID model;

    // 起動確認.
    private void Awake()
    {
        if (bodyParent == null)
        {
            Debug.LogErrorFormat("bodyParent is null.");
        }
        if (nakaParent == null)
        {
            Debug.LogErrorFormat("nakaParent is null.");
        }
        if (sakiParent == null)
        {
            Debug.LogErrorFormat("sakiParent is null.");
        }

        // Applies the model chosen in the inspector at startup.
        Setup(model);
    }

    // 設定.
    public void Setup(PlayerData.ModelID target)
    {
        // モデルID保存.
        model = target;

        for (int i = 0; i < bodyParent.transform.childCount; i++)
        {
            bodyParent.transform.GetChild(i).gameObject.SetActive(false);
        }
        for (int i = 0; i < nakaParent.transform.childCount; i++)
        {
            nakaParent.transform.GetChild(i).gameObject.SetActive(false);
        }
        for (int i = 0; i < sakiParent.transform.childCount; i++)
        {
            sakiParent.transform.GetChild(i).gameObject.SetActive(false);
        }

        // 数値化.
        var _model = (int)target;

        // Each table needs an entry at the model's integer value, and that entry must be a valid
        // child index: model 2 with bodyTable[2] = 4 enables body child 4, while a short table or
        // a too-large index throws.
        int _no;

        _no = bodyTable[_model];
        var _bodyChild = bodyParent.transform.GetChild(_no).gameObject;
        _bodyChild.SetActive(true);
        _bodyChild.transform.localPosition = Vector3.zero;

        _no = nakeTable[_model];
        var _nakaChild = nakaParent.transform.GetChild(_no).gameObject;
        _nakaChild.SetActive(true);
        _nakaChild.transform.localPosition = Vector3.zero;

        _no = sakiTable[_model];
        var _sakiChild = sakiParent.transform.GetChild(_no).gameObject;
        _sakiChild.SetActive(true);
        _sakiChild.transform.localPosition = Vector3.zero;
    }
    // パーツすべてにプロぺティを適用.
    public void SetMaterialPropertyBlock(MaterialPropertyBlock props)
    {
        // 体.
        var _body = bodyParent.GetComponentsInChildren<Renderer>(true);
        // Inactive renderers are included, so hidden variants already carry the block when Setup
        // enables them later.
        foreach (var r in _body)
        {
            r.SetPropertyBlock(props);
        }
        // 中.
        var _naka = nakaParent.GetComponentsInChildren<Renderer>(true);
        foreach (var r in _naka)
        {
            r.SetPropertyBlock(props);
        }
        // 先.
        var _saki = sakiParent.GetComponentsInChildren<Renderer>(true);
        foreach (var r in _saki)
        {
            r.SetPropertyBlock(props);
        }
    }
}
