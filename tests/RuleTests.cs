using System.Collections.Generic;
using System.Linq;
using Core;
using Core.Data;
using UnityEngine;
using Xunit;

/// <summary>The rules, branches and error paths that the game rests on.</summary>
public class RuleTests
{
    [Fact]
    public void PlayerConfig_TailForceAndAttackSpeedFollowTheLevel()
    {
        var config = Scene.Game().pm.Config;
        Assert.Equal(1f, config.GetTailLength(1));
        Assert.Equal(5f, config.GetTailLength(5));
        Assert.Equal(1f, config.GetAttackSpeed(1));
        Assert.Equal(2f, config.GetAttackSpeed(10));
        Assert.Equal(2f, config.GetAttackSpeed(30));
        Assert.Equal(40f, config.GetForceFactor(0));
        Assert.Equal(50f, config.GetForceFactor(5));
    }

    [Fact]
    public void PlayerData_ScoreTableClampsAndLevelStopsAtTheMax()
    {
        Scene.Game();
        var data = new PlayerData();
        data.Reset(3);
        data.KillCounter = 2;
        Assert.Equal(170, data.GetScore(1));
        Assert.Equal(30, data.GetScore(12));
        data.ResultOrder = 4;
        Assert.Equal(60, data.GetScore((int)PlayerData.ScoreID.EXP));
        for (int i = 0; i < 20; i++) data.AddLevel();
        Assert.Equal(10, data.Level);
    }

    [Fact]
    public void ResultHandler_CountsPlacesDownToFirstAndLooksThemUp()
    {
        var gm = Scene.Round();
        var result = gm.result;
        Assert.Null(result.GetDataFromOrder(8));
        var order = Enumerable.Range(1, 7).Select(Scene.Cpu).ToList();
        order.Add(gm.pm.PlayerCtrl);
        order.Add(Scene.Cpu(1));
        foreach (var p in order) result.ResultRank(p);
        Assert.Equal(1, gm.pm.PlayerCtrl.Data.ResultOrder);
        Assert.Equal(1, Scene.Cpu(1).Data.ResultOrder);
        Assert.Equal(7, Scene.Cpu(2).Data.ResultOrder);
        Assert.Same(Scene.Cpu(2), result.GetDataFromOrder(7));
        Assert.Same(gm.pm.PlayerCtrl, result.GetDataFromOrder(1));
        Assert.Null(result.GetDataFromOrder(0));
        Assert.Null(result.GetDataFromOrder(9));
    }

    [Fact]
    public void SidePopup_NeedsTwoNamesForACombo_AndKillsComeFirst()
    {
        var gm = Scene.Round();
        var side = gm.gameUI.side;
        side.AddComboName("Rex");
        side.AddComboName("Rex");
        Host.Run(1.5f);
        Assert.False(Scene.Shown("SideText"));
        side.AddComboName("Momo");
        side.AddKillName("Kiki");
        Host.Run(1.1f);
        var text = Scene.Text("SideText").text;
        Assert.Contains("KILL!", text);
        Assert.Contains("Kiki", text);
        Assert.DoesNotContain("HIT COMBO!", text);
        Host.Run(4f);
        Assert.False(Scene.Shown("SideText"));
        side.AddComboName("Taro");
        side.AddComboName("Nana");
        Host.Run(1.1f);
        Assert.StartsWith("<size=130%><color=yellow>2<size=100%>HIT COMBO!", Scene.Text("SideText").text);
    }

    [Fact]
    public void ItemManager_PicksTheSpawnPointAndDropsNothingWhenThePoolIsFull()
    {
        var gm = Scene.Round();
        var point = gm.items.GetSpwarnPoint(3);
        Assert.Equal(3f, point.y);
        Assert.True(new Vector2(point.x - 3, point.z - 3).magnitude <= 10f);
        var pool = Scene.Get<List<GameObject>>(gm.items, "itemPool");
        for (int i = 0; i < 10; i++) gm.items.AddItemOne(i % 4);
        Assert.All(pool, item => Assert.True(item.activeSelf));
        var positions = pool.Select(item => item.transform.position).ToList();
        gm.items.AddItemOne();
        Assert.Equal(positions, pool.Select(item => item.transform.position).ToList());
        Assert.Null(Scene.Get<List<BombHandler>>(gm.items, "bombPool").FirstOrDefault(b => b.gameObject.activeSelf));
        gm.State = GameState.Result;
        gm.items.AddBombOne();
        Assert.Null(Scene.Get<List<BombHandler>>(gm.items, "bombPool").FirstOrDefault(b => b.gameObject.activeSelf));
    }

    [Fact]
    public void TailHandler_CutoffKeepsTheSegmentsOutsideTheBlast()
    {
        var gm = Scene.Round();
        var tail = gm.pm.PlayerCtrl.GetComponent<TailHandler>();
        var at = gm.pm.PlayerCtrl.transform.position;
        Assert.Equal(1, tail.CutoffTail(at, 5));
        tail.UpdateTail(4);
        Assert.Equal(4, tail.CutoffTail(at + new Vector3(20, 0, 0), 5));
        Assert.Equal(1, tail.CutoffTail(at, 5));

        // A blast that cuts a grown tail short of the body plays no grow pulse.
        gm.pm.PlayerCtrl.Data.Level = 5;
        tail.SetTail(5);
        Host.Run(1f);
        var body = Scene.Get<Rigidbody>(tail, "body").transform;
        var segments = Scene.Get<HingeJoint[]>(tail, "nakaArray");
        segments[2].transform.position = segments[3].transform.position = at + new Vector3(0, 5, 0);
        gm.pm.PlayerCtrl.ExplosiveHandler(at + new Vector3(0, 5, 0), 0.3f);
        Assert.Equal(3, gm.pm.PlayerCtrl.Level);
        Host.Run(0.1f);
        Assert.Equal(1f, body.localScale.x, 3);
    }

    [Fact]
    public void BombHandler_BlinksFasterThenEndsQuietlyOffTheStage()
    {
        var gm = Scene.Round();
        var bomb = Scene.DropBomb(gm, 0, new Vector3(0, 3, 0));
        var psArea = Scene.Get<ParticleSystem>(bomb, "psArea");
        Host.Run(1f);
        Assert.Equal(1f, psArea.main.simulationSpeed, 2);
        Host.Run(2f);
        Assert.Equal(2.5f, psArea.main.simulationSpeed, 1);
        Host.Run(1.6f);
        Assert.Equal(4f, psArea.main.simulationSpeed, 2);

        var far = Scene.DropBomb(gm, 1, new Vector3(20, 3, 0));
        Host.Run(2f);
        Assert.False(far.gameObject.activeSelf);
        Assert.False(Scene.Get<ParticleSystem>(far, "psBomb").gameObject.activeSelf);
        Assert.Contains(Host.All<ParticleSystem>(), p => p.name.StartsWith("EffectItemDrop") && p.isPlaying);
    }

    [Fact]
    public void BombHandler_TriggerExplodesAfterTheSwell()
    {
        var gm = Scene.Round();
        // The bomb is knocked out over the edge, where the area stops following it; the blast goes
        // off where the bomb is, far from the player.
        var bomb = Scene.DropBomb(gm, 0, new Vector3(14, 3, 0));
        Host.RunFrame();
        bomb.transform.GetChild(0).position = new Vector3(24, 3, 0);
        gm.pm.PlayerCtrl.transform.position = new Vector3(12, 0.4f, 0);
        Host.RunFrame();
        bomb.Trigger();
        var psBomb = Scene.Get<ParticleSystem>(bomb, "psBomb");
        Host.Run(0.25f);
        Assert.False(psBomb.isPlaying);
        Host.Run(0.1f);
        Assert.True(psBomb.isPlaying);
        Assert.False(bomb.transform.GetChild(0).gameObject.activeSelf);
        Assert.Equal(0, gm.Record.Explosives);
    }

    [Fact]
    public void RankHandler_ButtonsWaitForTheEntry_AndSkipFreesThem()
    {
        var gm = Scene.Game();
        var rank = Scene.Get<RankHandler>(gm.gameUI, "rankHandler");
        int calls = 0;
        rank.DoEntry();
        rank.CallBackNextGame = () => calls++;
        Host.Run(3.2f);
        rank.OnClickNextGame();
        Assert.Equal(0, calls);
        Host.Run(0.4f);
        rank.OnClickNextGame();
        Assert.Equal(1, calls);

        rank.DoEntry();
        Host.Run(0.5f);
        rank.SkipEntry();
        rank.OnClickNextGame();
        Assert.Equal(2, calls);
    }

    [Fact]
    public void UserDataStore_RankUpCarriesTheRestAndCanClimbSeveralRanks()
    {
        Scene.Game();
        var store = new UserDataStore();
        store.AddExp(80);
        store.AddExp(50);
        store.SetRankUp();
        Assert.Equal(1, store.GetRank());
        Assert.Equal(30, store.GetExp());
        Assert.Equal(200, store.GetRankUpRequired(0));
        store.AddExp(480);
        store.SetRankUp();
        Assert.Equal(3, store.GetRank());
        Assert.Equal(10, store.GetExp());
        Assert.Contains(Host.Logs, l => l.Contains("AnalyticsEvent.LevelUp(3)"));
    }

    [Fact]
    public void Analytics_DaySummariesAddUpAndGoOutOnce()
    {
        Scene.Game();
        Assert.DoesNotContain(Host.Logs, l => l.Contains("Sending First Day Data"));
        long firstPlay = long.Parse(Prefs.GetString("FacebookAnalyticsFirstPlayTime"));
        Core.AnalyticsService.FinalizeFacebookAutoData(10f, "Title", 1);
        Core.AnalyticsService.FinalizeFacebookAutoData(3.7f, "Game", 2);
        Assert.Equal(13, Prefs.GetInt("FacebookAnalyticsFirstDataSessionLength"));
        Prefs.SetString("FacebookAnalyticsFirstPlayTime", (firstPlay - System.TimeSpan.TicksPerDay * 3).ToString());
        Core.AnalyticsService.FinalizeFacebookAutoData(4f, "Game", 3);
        Assert.Equal(13, Prefs.GetInt("FacebookAnalyticsFirstDataSessionLength"));
        Scene.Game(1, Scene.PrefsFile);
        Assert.Contains(Host.Logs, l => l.Contains("FB.LogAppEvent(Day 1 Session) session=13"));
        Assert.Contains(Host.Logs, l => l.Contains("FB.LogAppEvent(Day 1 Play Stage) stage=2"));
        Scene.Game(1, Scene.PrefsFile);
        Assert.Contains(Host.Logs, l => l.Contains("FB.LogAppEvent(Day 2 Session) session=4"));
        Scene.Game(1, Scene.PrefsFile);
        Assert.DoesNotContain(Host.Logs, l => l.Contains("FB.LogAppEvent(Day"));
    }

    [Fact]
    public void Prefs_AnyNonZeroIntReadsAsTrue()
    {
        Scene.Open(1);
        Prefs.SetInt("flag", 2);
        Assert.True(Prefs.GetBool("flag"));
        Prefs.SetBool("flag", false);
        Assert.Equal(0, Prefs.GetInt("flag", 5));
        Assert.True(Prefs.GetBool("missing", true));
    }

    [Fact]
    public void Fighter_LandsIsKnockedAndLandsAgainWithTheAttackerCleared()
    {
        var gm = Scene.Round();
        var cpu = Scene.Cpu(1);
        Host.Run(0.6f);
        Assert.True(Scene.Get<bool>(cpu, "OnGround"));
        cpu.ApplyForce(cpu.transform.position + new Vector3(-1, 0, 0), 1);
        cpu.ApplyForce(cpu.transform.position + new Vector3(-1, 5, 0), 1);
        Assert.Equal(50f * (float)System.Math.Sqrt(2), Scene.Get<Vector3>(cpu, "recordForce").magnitude, 2);
        cpu.IsFromPlayer = true;
        cpu.ForceFromID = 0;
        Host.Run(0.2f);
        Assert.False(Scene.Get<bool>(cpu, "OnGround"));
        Assert.False(cpu.AgentSwitch);
        Assert.True(Scene.RunUntil(() => Scene.Get<bool>(cpu, "OnGround"), 3f));
        Assert.False(cpu.IsFromPlayer);
        Assert.Equal(-1, cpu.ForceFromID);
        Assert.True(cpu.AgentSwitch);
        Assert.True(cpu.IsStage);
    }
}
