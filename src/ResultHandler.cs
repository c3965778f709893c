/*
 * Assigns finishing positions as players drop out. Initialize sets the counter to MaxPlayers, and
 * each ResultRank call hands out the current position, counts down and appends the player, so the
 * list holds the worst finisher first.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResultHandler : MonoBehaviour {

    [SerializeField]
    List<PlayerController> rankList =  new List<PlayerController>();

    GameManager gm;
    int resultOrder = 0; // ここからカウントダウンし、1まで減らす
    int maxPlayers = 0;

    public void Initialize ()
    {
        gm = Singleton<GameManager>.Instance;
        maxPlayers = gm.pm.Config.MaxPlayers;
        resultOrder = maxPlayers;
        rankList.Clear();
    }

    public void ResultRank(PlayerController target)
    {
        target.Data.ResultOrder = resultOrder;
        // Clamped at 1, so any calls after the last position has been given out also receive 1.
        resultOrder = Mathf.Clamp(resultOrder - 1, 1, maxPlayers);
        rankList.Add(target);
    }

    // 指定した順位にいるプレイヤーの成績情報を返すメソッド(rank = 0は存在しないID)
    // 要素が後ろ[0 1 2 3 4 5 ... N]から前[N-1 ... 5 4 3 2 1 0]の順番で追加されますので
    // 指定idから逆算して要素数から引いてた値を返却します
    public PlayerController GetDataFromOrder(int orderID)
    {
        if(orderID<=0 || orderID>maxPlayers)
        {
            return null;
        }

        var arrayLength = rankList.Count;
        // With 8 players, order 8 maps to index 0 and order 1 to index 7; a position not yet
        // handed out gives null.
        var resultArrayID = maxPlayers-orderID;
        if (resultArrayID < arrayLength)
        {
            return rankList[resultArrayID];
        }

        return null;
    }
}
