/*
 * Holds the per-match counters and the player's final rank. Reset puts every field back to the
 * same values the field initialisers give, including rank 8.
 */
using UnityEngine;

[System.Serializable]
public class GamePlayData
{
    [SerializeField]
    public int Kills;  // Cpuキル数
    [SerializeField]
    public int Meats;  // 食べたアイテム
    [SerializeField]
    public int Hits;  // 喰らった攻撃回数
    [SerializeField]
    public int Explosives;  // 喰らった爆発回数
    [SerializeField]
    public int AttackTimes;  // 攻撃回数(出し終わった攻撃の数)

    [SerializeField]
    public float DragTime;   // プレイヤーの残留時間
    [SerializeField]
    public int ResultRank = 8; //プレイヤー順位

    public GamePlayData()
    {

    }

    /// <summary>
    /// データを初期化する
    /// </summary>
    public void Reset()
    {
        Kills = 0;
        Meats = 0;
        Hits = 0;
        Explosives = 0;
        ResultRank = 8;
        AttackTimes = 0;
        DragTime = 0;
    }

}
