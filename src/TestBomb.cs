using UnityEngine;

public class TestBomb : MonoBehaviour {

    [SerializeField]
    BombHandler bomb = null;

    [SerializeField]
    GameObject niku = null;

    private void Start()
    {
        bomb.CallBackOnHitNiku = HitNiku;
        bomb.CallBackOnHitBomb = HitBomb;

        posNiku = niku.transform.position;

        ResetBomb();
    }

    /// <summary>
    /// Looks for the handler on the parents first, then on the hit object itself.
    /// </summary>
    void HitBomb(GameObject obj)
    {
        var hit = obj.GetComponentInParent<BombHandler>();

        if(hit == null)
        {
            hit = obj.GetComponent<BombHandler>();
        }

        hit.Trigger();
    }

    void HitNiku(GameObject obj)
    {
        obj.SetActive(false);
    }

    Vector3 posNiku;

    /// <summary>
    /// Puts the target back at its starting position and drops a new bomb 3 units above the origin.
    /// </summary>
    public void ResetBomb()
    {
        niku.transform.position = posNiku;
        // HitNiku hides the meat and the bomb hides itself after exploding, so both are shown again
        // before the drop, as ItemManager.AddBombOne does for its bombs.
        niku.SetActive(true);
        bomb.gameObject.SetActive(true);
        bomb.SpwarnBomb(Vector3.up*3);
    }

    private void Update()
    {
        bomb.OnUpdate();
    }
}
