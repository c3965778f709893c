/*
 * Keeps fixed-size pools of meat items and bombs and spawns them around scene-placed spawn points.
 * Awake records each spawn marker's position, hides the markers and instantiates inactive copies
 * of both prefabs under their parent objects. Initialize must run before OnUpdate or any spawn
 * call, because it fetches the GameManager; it gathers those children into the pool lists and
 * wires each bomb's hit callbacks back to this class. OnUpdate spawns items and bombs on separate
 * timers and forwards updates to active bombs only. An object counts as free whenever it is
 * inactive, so recycling is just deactivation.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
public class ItemManager : MonoBehaviour
{
    [Header("ItemNiku")]
    [SerializeField]
    private GameObject prefabItem=null; //Item単体のプレハブ
    [SerializeField]
    private GameObject parentItem=null; //Itemの親座標
    [SerializeField]
    private int MaxNumber = 10; //最大出現数
    [SerializeField]
    private int NikuSpwarnNumber = 3;
    [SerializeField]
    private float NikuSpwarnTime = 3f;
    [Header("ItemBomb")]
    [SerializeField]
    private BombHandler prefabBomb = null; //Item単体のプレハブ
    [SerializeField]
    private GameObject parentBomb = null; //Itemの親座標
    [SerializeField]
    private int MaxBombNumber = 5; //最大出現数
    [SerializeField]
    private int BombSpwarnNumber = 2;
    [SerializeField]
    private float BombSpwarnTime = 6f;
    [Header("Ground")]
    [SerializeField]
    private float randomRadius = 10f;//出現時ランダムで散らばる値
    [SerializeField]
    private float SpwarnPointHeight = 3;
    [SerializeField]
    private GameObject parentGround=null;
    [Header("SpwarnPoint")]
    [SerializeField]
    private GameObject spwarnPoint=null;
    /// <summary>
    /// World positions of the spawn markers, captured in Awake; moving the markers later does not
    /// change them.
    /// </summary>
    private Vector3[] spwarnPoints;
    //スポーン用時間
    private float nikuTimer =0;
    private float bombTimer =0;

    //実際に出現するItemのプール
    [Header("Debug")]
    [SerializeField]
    private List<GameObject> itemPool = new List<GameObject>();
    [SerializeField]
    private List<BombHandler> bombPool = new List<BombHandler>();
    private GameManager gm;
    
    private void Awake()
    {
        //Check Error
        if(prefabItem==null)
        {
            Debug.LogErrorFormat(string.Format("prefabItem is null."));
        }
        if(parentItem==null)
        {
            Debug.LogErrorFormat(string.Format("parentItem is null."));
        }
        if(parentGround == null)
        {
            Debug.LogErrorFormat("parentGround is null.");
        }
        if(spwarnPoint == null)
        {
            Debug.LogErrorFormat("spwarnPoint is null.");
        }
        if(prefabBomb==null)
        {
            Debug.LogErrorFormat(string.Format("prefabBomb is null."));
        }
        if(parentBomb==null)
        {
            Debug.LogErrorFormat(string.Format("parentBomb is null."));
        }
        // The marker children are hidden, so only their positions matter at runtime.
        spwarnPoints = new Vector3[spwarnPoint.transform.childCount];
        for(int i=0;i<spwarnPoint.transform.childCount;i++)
        {
            var recycle = spwarnPoint.transform.GetChild(i).gameObject;
            if(recycle!=null)
            {
                recycle.SetActive(false);
                spwarnPoints[i] = recycle.transform.position;
            }
        }
        InstantiateItem();
        InstantiateBomb();
    }
    private  void InstantiateBomb()
    {
        // Deactivating the source first means each copy is created inactive.
        prefabBomb.gameObject.SetActive(false);
        for(int i=0;i<MaxBombNumber;i++)
        {
            var setupItem = Instantiate(prefabBomb,parentBomb.transform).gameObject;
            setupItem.gameObject.SetActive(false);
            setupItem.transform.name ="Bomb" + (i+1).ToString();
        }
    }
    private void InstantiateItem()
    {
        prefabItem.SetActive(false);
        for(int i=0;i<MaxNumber;i++)
        {
            var setupItem = Instantiate(prefabItem,parentItem.transform);
            setupItem.SetActive(false);
            setupItem.name = "Item" + (i+1).ToString();
        }        
    }


    public void Initialize()
    {
        gm = Singleton<GameManager>.Instance;
        //Bomb
        bombPool.Clear();
        // Pools are rebuilt from the parents' current children, so calling Initialize again resets
        // every bomb and item to inactive.
        for(int i=0;i<parentBomb.transform.childCount;i++)
        {
            var recycle = parentBomb.transform.GetChild(i).gameObject;
            if(recycle!=null)
            {
                recycle.SetActive(false);
                var script = recycle.GetComponent<BombHandler>();
                script.Initialize();
                // Bomb hits route back here: meat is recycled with smoke, another bomb is
                // triggered, and a player is passed to its ExplosiveHandler.
                script.CallBackOnHitNiku = RecycleItemFromBomb;
                script.CallBackOnHitBomb = ChainBomb;
                script.CallBackOnHitPlayer = ExplosivePlayer;
                bombPool.Add(script);
            }
        }
        //Item
        itemPool.Clear();
        for(int i=0;i<parentItem.transform.childCount;i++)
        {
            var recycle = parentItem.transform.GetChild(i).gameObject;
            if(recycle!=null)
            {
                recycle.SetActive(false);
                itemPool.Add(recycle);
            }
        }
        //Gaming
        if(gm.IsGaming)
        {
            //最初の投下
            for(int i=0;i<spwarnPoint.transform.childCount;i++)
            {
                AddItemOne(i);
            }
        }
    }
    public void  OnUpdate()
    {
        nikuTimer += Time.deltaTime;
        // With NikuSpwarnNumber 3 and NikuSpwarnTime 3, up to three items appear every three
        // seconds. Resetting to zero discards any overshoot past the threshold.
        if(nikuTimer>=NikuSpwarnTime)
        {
            nikuTimer = 0;
            for(int i=0;i<NikuSpwarnNumber;i++)
            {
                AddItemOne();
            }
        }
        bombTimer += Time.deltaTime;
        if(bombTimer >= BombSpwarnTime)
        {
            bombTimer = 0;
            // AddBombOne is called without an index, so its default of 0 places these bombs around
            // the first spawn point.
            for(int i =0;i<BombSpwarnNumber;i++)
            {
                AddBombOne();
            }
        }
        // Only active bombs receive OnUpdate; inactive pooled ones stay idle.
        var active = bombPool.Where(x=>x.gameObject.activeSelf==true);
        foreach(var bomb in active)
        {
            bomb.OnUpdate();
        }
    }

    public Vector3 GetSpwarnPoint(int inx = -1)
    {
        // The offset lies in the XZ plane within randomRadius and is lifted by SpwarnPointHeight.
        Vector2 pos = UnityEngine.Random.insideUnitCircle*randomRadius;
        int next = spwarnPoints.Length;
        int index = UnityEngine.Random.Range(0,next);
        // Indices outside 0..Length-1, including the default -1, keep the random choice. For
        // example, with 4 points, inx 2 uses the third marker and inx 7 a random one. At least one
        // marker is required, since an empty array makes the lookup throw.
        if(inx>=0 && inx < next)
        {
            index = inx;
        }
        return spwarnPoints[index] + new Vector3(pos.x,SpwarnPointHeight,pos.y);
    }

    public void AddItemOne(int inx = -1)
    {
        // No spawning happens during the result or ready phase; a pool with no inactive item is
        // also a silent no-op.
        if(gm.IsResult) return;
        if(gm.IsReadyGo) return;
        var item = itemPool.FirstOrDefault(x=>x.gameObject.activeSelf==false);

        if(item == null)
        {
            return;
        }
        item.transform.position = GetSpwarnPoint(inx);
        item.SetActive(true);
    }
    public void AddBombOne(int inx=0)
    {
        if(gm.IsResult) return;
        if(gm.IsReadyGo) return;
        var bomb = bombPool.FirstOrDefault(x=>x.gameObject.activeSelf==false);
        if(bomb == null)
        {
            return;
        }
        var pos = GetSpwarnPoint(inx);
        // The bomb is activated before SpwarnBomb positions it.
        bomb.gameObject.SetActive(true);
        bomb.SpwarnBomb(pos);
    }

    private void ExplosivePlayer(GameObject obj,Vector3 from,float radius)
    {
        // The hit collider may sit on a child object, so the parent chain is searched when the
        // object itself lacks a PlayerController; hits with none are ignored.
        PlayerController player = obj.GetComponent<PlayerController>();
        if(player==null)
        {
            player = obj.GetComponentInParent<PlayerController>();
        }
        if(player!=null)
        {
            player.ExplosiveHandler(from,radius);
        }
    }
    private void ChainBomb(GameObject obj)
    {
        // GetComponentInParent also checks the object itself, so the second lookup only repeats
        // that check.
        var script = obj.GetComponentInParent<BombHandler>();
        if(script == null)
        {
            script = obj.GetComponent<BombHandler>();
        }
        script.Trigger();
    }

    public void RecycleItem(GameObject obj,bool isFromBomb=false)
    {
        // Smoke shows only for bomb hits on items that are still active, so an already recycled
        // item gets no second effect.
        if(isFromBomb && obj.activeSelf)
        {
            gm.effects.EffectSmoke(obj.transform.position);
        }
        // Deactivation alone returns the object to its pool, since spawning picks the first
        // inactive entry.
        obj.SetActive(false);
    }
    private void RecycleItemFromBomb(GameObject obj)
    {
        RecycleItem(obj,true);
    }

    public GameObject GetNearestItem(Vector3 worldPos)
    {
        // Returns null when no item is active; ties keep pool order because OrderBy is stable.
        var obj = itemPool.Where(x=>x.gameObject.activeSelf==true);
        return obj.OrderBy(x=>Vector3.Distance(worldPos,x.transform.position)).FirstOrDefault();
    }
    
}
