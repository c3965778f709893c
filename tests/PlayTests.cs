/*
 * Plays the game end to end: each test first builds a scene through Scene.Game, Scene.Round or
 * Scene.Open, then drives it with Scene.Do commands or Host mouse calls. It advances simulated
 * time with Host.Run, Host.RunFrame or Scene.RunUntil, and checks game state, shown texts, saved
 * prefs and Host.Logs. Private fields are read by name through Scene.Get, so renaming such a field
 * breaks every test that reads it. Many waits, such as 1.1 s or 2.1 s, sit just past a step the
 * test then checks, so changing the game's timings can break them.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Data;
using UnityEngine;
using Xunit;

/// <summary>One test for each thing the game does, run through the start's scene and its commands.</summary>
public class PlayTests
{
    /// <summary>
    /// A fresh game opens on Title with the default name PLAYER and the player on stage at x 0,
    /// carrying the model ID the store saved. All seven rivals are inactive, no item is out, and
    /// the main camera sits on the objTitle pose.
    /// </summary>
    [Fact]
    public void Title_ShowsStartAndSavedNameAndHidesTheRivals()
    {
        var gm = Scene.Game();
        Assert.Equal(GameState.Title, gm.State);
        Assert.True(Scene.Shown("Start"));
        Assert.Equal("PLAYER", Host.All<TMPro.TMP_InputField>().Single().text);
        var player = gm.pm.PlayerCtrl;
        Assert.True(player.IsStage);
        Assert.Equal(0f, player.transform.position.x, 3);
        var saved = new UserDataStore();
        saved.LoadData();
        Assert.Equal(player.Data.GetModelID(), saved.GetCharacterID());
        Assert.All(Enumerable.Range(1, 7), n => Assert.False(Scene.Cpu(n).gameObject.activeSelf));
        Assert.DoesNotContain(Host.All<Rigidbody>(), r => r.CompareTag("Item") && r.gameObject.activeInHierarchy);
        Assert.Equal(Scene.Get<GameObject>(gm.cam, "objTitle").transform.position, Camera.main.transform.position);
    }

    [Fact]
    public void Name_IsSavedAtOnceShownOnTheTagAndKeptForTheNextRun()
    {
        var gm = Scene.Game();
        // Typing alone, with no Start click, already writes the name to prefs, since a new store
        // that loads them reads it back.
        Scene.Do("type Ann");
        var saved = new UserDataStore();
        saved.LoadData();
        Assert.Equal("Ann", saved.GetName());
        Scene.Do("click Start");
        // The 2.1 s covers READY and GO, which end at about 2.1 s in the round-start test, after
        // which the name tag is set.
        Host.Run(2.1f);
        // The tag prefixes the name with sprite 0, the same prefix the player's row carries in the
        // result table.
        Assert.Equal("<sprite=0>Ann", Scene.Text("name").text);
        // Rebuilding the game over the same prefs file stands for the next run, so the input field
        // shows the kept name instead of PLAYER.
        Scene.Game(1, Scene.PrefsFile);
        Assert.Equal("Ann", Host.All<TMPro.TMP_InputField>().Single().text);
    }

    /// <summary>
    /// After Start the state is ReadyGo with READY shown. By 1.1 s READY gives way to GO!, and by
    /// 2.1 s the state is Gaming.
    /// </summary>
    [Fact]
    public void RoundStart_ReadyGoThenSevenNamedRivalsAndDrops()
    {
        var gm = Scene.Game();
        Scene.Do("click Start");
        Assert.Equal(GameState.ReadyGo, gm.State);
        Assert.True(Scene.Shown("READY"));
        Host.Run(1.1f);
        Assert.False(Scene.Shown("READY"));
        Assert.True(Scene.Shown("GO!"));
        Host.Run(1f);
        Assert.Equal(GameState.Gaming, gm.State);
        var names = System.IO.File.ReadAllLines(System.IO.Path.Combine(System.AppContext.BaseDirectory, "RandomNamesData.txt"));
        var cpus = Enumerable.Range(1, 7).Select(Scene.Cpu).ToList();
        Assert.All(cpus, c => Assert.True(c.IsStage && c.gameObject.activeSelf));
        // A HudName may begin with a tag closed by '>'. Taking the text after the first '>' leaves
        // the bare name, and when there is no '>', IndexOf gives -1, so Substring(0) keeps the
        // whole string.
        var cpuNames = cpus.Select(c => c.Data.HudName.Substring(c.Data.HudName.IndexOf('>') + 1)).ToList();
        Assert.Equal(7, cpuNames.Distinct().Count());
        Assert.All(cpuNames, n => Assert.Contains(n, names));
        Assert.Equal(" x 0", Scene.Text("KillsText").text);
        // Eight active tags named "name": the player's and the seven rivals'.
        Assert.Equal(8, Host.All<TMPro.TextMeshProUGUI>().Count(t => t.name == "name" && t.isActiveAndEnabled));
        Assert.Equal(Scene.Get<GameObject>(gm.cam, "objGame").transform.position, Camera.main.transform.position);
        // No item is out when play begins, and one more second brings exactly three.
        Assert.DoesNotContain(Host.All<Rigidbody>(), r => r.CompareTag("Item") && r.gameObject.activeInHierarchy);
        Host.Run(1f);
        Assert.Equal(3, Host.All<Rigidbody>().Count(r => r.CompareTag("Item") && r.gameObject.activeInHierarchy));
    }

    /// <summary>
    /// On the 1080 x 1920 screen, 540,960 is the centre. Dragging right by 60 and then 260 pixels
    /// must turn the player to face +x within about 8 degrees (cos 8° ≈ 0.990) and run it past x 3
    /// in one second. DragTime counts the held second, and the release counts as one attack.
    /// </summary>
    [Fact]
    public void Steer_DragTurnsAndRunsThePlayerAndRecordsTheDragTime()
    {
        var gm = Scene.Round();
        var player = gm.pm.PlayerCtrl;
        Scene.Do("press 540 960");
        Scene.Do("drag 600 960");
        Scene.Do("drag 800 960");
        Host.Run(1f);
        Assert.True(player.transform.position.x > 3, player.transform.position.ToString());
        Assert.True(player.transform.forward.x > 0.99f);
        Assert.InRange(gm.Record.DragTime, 0.95f, 1.05f);
        Scene.Do("release");
        Assert.Equal(1, gm.Record.AttackTimes);
    }

    /// <summary>
    /// Two rivals stand 1.2 units to either side of the player, so one swing must reach both. Each
    /// must be in HITTED, marked as hit by the player with ForceFromID 0 (the player's ID, as in
    /// the ring-out test), and lifted from y 0.4 above 0.6.
    /// </summary>
    [Fact]
    public void Attack_ReleaseSwingsAndKnocksBothRivalsInReachForACombo()
    {
        var gm = Scene.Round();
        var a = Scene.Cpu(1);
        var b = Scene.Cpu(2);
        a.transform.position = new Vector3(1.2f, 0.4f, 0);
        b.transform.position = new Vector3(-1.2f, 0.4f, 0);
        Host.Run(0.6f);
        Scene.Do("tap 540 960");
        Host.Run(0.6f);
        foreach (var cpu in new[] { a, b })
        {
            Assert.Equal("HITTED", Host.AnimatorState(Scene.Get<Animator>(cpu, "anim")));
            Assert.True(cpu.IsFromPlayer);
            Assert.Equal(0, cpu.ForceFromID);
            Assert.True(cpu.transform.position.y > 0.6f);
        }
        Host.Run(1.2f);
        // The combo line shows 1.2 s later and names rival a.
        Assert.Contains("HIT COMBO!", Scene.Text("SideText").text);
        Assert.Contains(a.Data.HudName, Scene.Text("SideText").text);
    }

    /// <summary>
    /// Meat is placed 0.7 units ahead of the player at the origin. Within 0.1 s it must be hidden,
    /// the level must be 2 with one meat counted, the effect must play and the body must swell past
    /// scale 1.05. The tail count reaches 2 only a second later.
    /// </summary>
    [Fact]
    public void Eat_TouchingMeatGrowsTheTailAndCountsIt()
    {
        var gm = Scene.Round();
        var item = Scene.Get<List<GameObject>>(gm.items, "itemPool")[0];
        item.SetActive(true);
        item.transform.position = new Vector3(0, 0.25f, 0.7f);
        Host.Run(0.1f);
        Assert.False(item.activeSelf);
        Assert.Equal(2, gm.pm.PlayerCtrl.Level);
        Assert.Equal(1, gm.Record.Meats);
        Assert.True(Scene.Get<ParticleSystem>(gm.pm.PlayerCtrl, "effectItem").isPlaying);
        Assert.True(Scene.Get<Rigidbody>(gm.pm.PlayerCtrl.GetComponent<TailHandler>(), "body").transform.localScale.x > 1.05f);
        Host.Run(1f);
        Assert.Equal(2, gm.pm.PlayerCtrl.GetComponent<TailHandler>().NowTail);
    }

    [Fact]
    public void ItemsAndBombs_DropOnTimeAndABlastThrowsCutsAndClears()
    {
        var gm = Scene.Round();
        var player = gm.pm.PlayerCtrl;
        var bombs = Host.All<BombHandler>().Where(b => b.transform.parent == Scene.Get<GameObject>(gm.items, "parentBomb").transform).ToList();
        // Bomb 0 is dropped at (2,3,0). After 4.1 s, three bombs under parentBomb are active.
        var bomb = Scene.DropBomb(gm, 0, new Vector3(2, 3, 0));
        var meat = Scene.Get<List<GameObject>>(gm.items, "itemPool")[9];
        Host.Run(4.1f);
        Assert.Equal(3, bombs.Count(b => b.gameObject.activeSelf));
        // Fighters walking by push the bomb and eat meat, so the meat and the player are put beside it as it swells
        // and the rivals far from it.
        var bombBody = bomb.transform.GetChild(0).gameObject;
        Assert.True(Scene.RunUntil(() => Scene.Get<ParticleSystem>(bomb, "psLine").gameObject.activeSelf, 1f));
        var at = bombBody.transform.position;
        // Every pool item is hidden, so only the chosen meat, 1 unit across and 2 along from the
        // bomb body, lies in the blast.
        Scene.Get<List<GameObject>>(gm.items, "itemPool").ForEach(i => i.SetActive(false));
        meat.SetActive(true);
        meat.transform.position = new Vector3(at.x + 1, 0.25f, at.z + 2);
        player.transform.position = new Vector3(at.x - 2, 0.4f, at.z);
        // Rivals go to x -13 at z -6, -4 … 6 (2n - 8 for n = 1..7), far from the bomb.
        for (int n = 1; n <= 7; n++) Scene.Cpu(n).transform.position = new Vector3(-13, 0.4f, 2f * n - 8);
        // Level 3 with a matching tail and ForceFromID 3 are set so the blast can be seen to cut
        // the player back to level 1 and clear ForceFromID to -1.
        player.Data.Level = 3;
        player.GetComponent<TailHandler>().UpdateTail(3);
        player.ForceFromID = 3;
        Assert.True(Scene.RunUntil(() => !bombBody.activeSelf, 0.5f));
        Assert.Equal(1, player.Level);
        Assert.Equal(-1, player.ForceFromID);
        Assert.Equal(1, gm.Record.Explosives);
        Assert.True(player.GetComponent<Rigidbody>().velocity.y > 1f);
        Assert.False(meat.activeSelf);
        Assert.Equal(15, Scene.Get<ParticleSystem>(gm.effects, "smoke").particleCount);
    }

    /// <summary>
    /// The rival is flagged as last hit by the player (IsFromPlayer, ForceFromID 0) before it is
    /// pushed off, so its fall counts as the player's kill. As the first of eight fighters out, it
    /// gets result order 8.
    /// </summary>
    [Fact]
    public void RingOut_CreditsThePlayersKillAndRecordsThePlace()
    {
        var gm = Scene.Round();
        var cpu = Scene.Cpu(3);
        cpu.IsFromPlayer = true;
        cpu.ForceFromID = 0;
        Scene.OffStage(cpu);
        Assert.True(Scene.RunUntil(() => !cpu.IsStage, 2f));
        Assert.Equal(1, gm.Record.Kills);
        Assert.Equal(" x 1", Scene.Text("KillsText").text);
        Assert.Equal(1, gm.pm.PlayerCtrl.Data.KillCounter);
        Assert.Equal(8, cpu.Data.ResultOrder);
        Assert.False(Scene.Get<GameObject>(cpu.GetComponent<TailHandler>(), "objBody").activeSelf);
        Assert.Contains(Host.All<ParticleSystem>(), p => p.name.StartsWith("EffectPlayerDrop") && p.isPlaying);
        Host.Run(1.1f);
        // KILL! reaches the side text only after the 1.1 s wait.
        Assert.Contains("KILL!", Scene.Text("SideText").text);
    }

    /// <summary>
    /// After 1.1 s each rival's target is its nearest item. In 0.2 s more, at least five of the
    /// seven must close on it by over 0.5 units, and within 360 frames at least six must enter HIT
    /// or HIT_L.
    /// </summary>
    [Fact]
    public void CpuRivals_HeadForMeatAndSwing()
    {
        var gm = Scene.Round();
        var cpus = Enumerable.Range(1, 7).Select(Scene.Cpu).ToList();
        Host.Run(1.1f);
        var targets = cpus.Select(c => gm.items.GetNearestItem(c.transform.position)).ToList();
        var before = cpus.Select((c, k) => Vector3.Distance(c.transform.position, targets[k].transform.position)).ToList();
        Host.Run(0.2f);
        Assert.True(Enumerable.Range(0, 7).Count(k => Vector3.Distance(cpus[k].transform.position, targets[k].transform.position) < before[k] - 0.5f) >= 5);
        var swung = new HashSet<string>();
        for (int i = 0; i < 6 * 60; i++)
        {
            Host.RunFrame();
            foreach (var c in cpus)
            {
                var state = Host.AnimatorState(Scene.Get<Animator>(c, "anim"));
                if (state == "HIT" || state == "HIT_L") swung.Add(c.name);
            }
        }
        Assert.True(swung.Count >= 6, string.Join(",", swung));

        // A meat that a rival runs into during its swing is pushed ahead, and eaten at the next touch.
        var cpu = cpus.First(c => Scene.Get<bool>(c, "OnGround") && c.AgentSwitch);
        int level = cpu.Level;
        var meat = Scene.Get<List<GameObject>>(gm.items, "itemPool")[9];
        cpu.transform.position = new Vector3(-13, 0.4f, 13);
        // The attack animation event is called directly. Meat placed on the rival is pushed more
        // than 0.5 units away but stays active, and only after AnimEventIdle ends the swing is it
        // eaten, raising the level by one.
        cpu.AnimEventAttack();
        meat.SetActive(true);
        meat.transform.position = new Vector3(-13, 0.25f, 13);
        Host.Run(0.2f);
        Assert.True(meat.activeSelf && Vector3.Distance(meat.transform.position, new Vector3(-13, 0.25f, 13)) > 0.5f);
        cpu.AnimEventIdle();
        Assert.True(Scene.RunUntil(() => !meat.activeSelf, 1f));
        Assert.Equal(level + 1, cpu.Level);

        // A rival resting on the stage's edge walks on.
        var edge = new Vector3(15.3f, 0.4f, 0);
        var walker = cpus.First(c => c != cpu && Scene.Get<bool>(c, "OnGround") && c.AgentSwitch);
        walker.transform.position = edge;
        gm.pm.CpuRefreshAction();
        Host.Run(0.5f);
        Assert.True(Vector3.Distance(edge, walker.transform.position) > 1f, walker.transform.position.ToString());
    }

    /// <summary>
    /// After the player drops, the state stays Gaming at 0.9 s and becomes Result by 1.1 s. The
    /// player is 8th, the 1st row ends in a dash, and after 3.1 s more the eighth place has earned
    /// 10 exp, shown as 10/100.
    /// </summary>
    [Fact]
    public void GameOver_ShowsTheRingOutTableAndCountsTheExp()
    {
        var gm = Scene.Round();
        Scene.OffStage(gm.pm.PlayerCtrl);
        Assert.True(Scene.RunUntil(() => !gm.pm.PlayerCtrl.IsStage, 2f));
        Host.Run(0.9f);
        Assert.Equal(GameState.Gaming, gm.State);
        Host.Run(0.2f);
        Assert.Equal(GameState.Result, gm.State);
        Assert.True(Scene.Shown("RING OUT"));
        Assert.Contains("<sprite=0>PLAYER", Scene.Text("8th").text);
        Assert.EndsWith("-", Scene.Text("1st").text);
        Assert.Equal("8th", Scene.Text("TitleText").text);
        Host.Run(3.1f);
        Assert.Equal("10/100", Scene.Text("ExpText").text);
        Assert.Equal(10, gm.UserData.GetExp());
        Assert.Contains(Host.Logs, l => l.Contains("AnalyticsEvent.GameOver(Game Over) result=8"));
    }

    /// <summary>
    /// OffStage's second argument differs for each rival, from 20 up to 32. Once the stage is clear
    /// the player ranks 1st, VICTORY shows, and between 250 and 299 paper particles are alive.
    /// </summary>
    [Fact]
    public void Victory_LastRivalOutRanksThePlayerFirstAndPlaysTheEntry()
    {
        var gm = Scene.Round();
        for (int n = 1; n <= 7; n++) Scene.OffStage(Scene.Cpu(n), 18 + n * 2);
        Assert.True(Scene.RunUntil(() => gm.pm.CheckStageClear(), 2f));
        Assert.Equal(1, gm.pm.PlayerCtrl.Data.ResultOrder);
        Assert.True(Scene.Shown("VICTORY"));
        Assert.InRange(Scene.Get<ParticleSystem>(gm.effects, "paper").particleCount, 250, 299);
        Host.Run(1.55f);
        Assert.Equal(GameState.Result, gm.State);
        Host.Run(0.5f);
        // Half a second into Result, the 1st row's parent is still offset to the right and
        // NextGame is hidden. A tap ends the entry at once, putting the row at x 0 and showing
        // both buttons.
        Assert.True(Scene.Text("1st").transform.parent.localPosition.x > 0);
        Assert.False(Scene.Shown("NextGame"));
        Scene.Do("tap 540 960");
        Assert.True(Scene.Shown("NextGame") && Scene.Shown("NoThanks"));
        Assert.Equal(0f, Scene.Text("1st").transform.parent.localPosition.x);
        Assert.Contains("PLAYER", Scene.Text("1st").text);
        Assert.Contains(Host.Logs, l => l.Contains("AnalyticsEvent.LevelComplete(1) rank=0"));
    }

    /// <summary>
    /// Calling OnClickNextGame before the entry ends leaves the state at Result. After 3.5 s,
    /// clicking NextGame starts ReadyGo with rival 1 back on stage. Losing that round and clicking
    /// NoThanks returns to Title.
    /// </summary>
    [Fact]
    public void ResultButtons_WaitForTheEntryThenStartARoundOrGoToTheTitle()
    {
        var gm = Scene.Round();
        for (int n = 1; n <= 7; n++) Scene.OffStage(Scene.Cpu(n), 18 + n * 2);
        Assert.True(Scene.RunUntil(() => gm.State == GameState.Result, 4f));
        var rank = Scene.Get<RankHandler>(gm.gameUI, "rankHandler");
        rank.OnClickNextGame();
        Assert.Equal(GameState.Result, gm.State);
        Host.Run(3.5f);
        Scene.Do("click NextGame");
        Assert.Equal(GameState.ReadyGo, gm.State);
        Assert.True(Scene.Cpu(1).IsStage);
        Scene.OffStage(gm.pm.PlayerCtrl);
        Host.Run(2.1f);
        Assert.True(Scene.RunUntil(() => gm.State == GameState.Result, 3f));
        Scene.Do("click NoThanks");
        Assert.Equal(GameState.Title, gm.State);
        Assert.True(Scene.Shown("Start"));
    }

    /// <summary>
    /// A tag's local position is the rival's screen point minus 540,960, half of 1080 x 1920, so
    /// the canvas origin is the screen centre. A rival moved to the far corner (14,-14) leaves its
    /// tag clamped at x 380, with the arrow shown and the text turned.
    /// </summary>
    [Fact]
    public void Tags_FollowRivalsClampToTheEdgeAndGoWhenOut()
    {
        var gm = Scene.Round();
        var hud = Scene.Get<HudController>(gm.gameUI, "hud");
        var tags = Scene.Get<List<RectTransform>>(hud, "cpuHudArray");
        var arrows = Scene.Get<List<GameObject>>(hud, "cpuArrowArray");
        Host.RunFrame();
        var screen = Camera.main.WorldToScreenPoint(Scene.Cpu(1).transform.position);
        Assert.Equal(screen.x - 540, tags[0].localPosition.x, 1);
        Assert.Equal(screen.y - 960, tags[0].localPosition.y, 1);
        Assert.False(arrows[0].activeSelf);
        Scene.Cpu(2).transform.position = new Vector3(14, 0.4f, -14);
        Host.RunFrame();
        Assert.Equal(380f, tags[1].localPosition.x, 1);
        Assert.True(arrows[1].activeSelf);
        Assert.NotEqual(0f, Scene.Get<List<TMPro.TextMeshProUGUI>>(hud, "cpuTextArray")[1].transform.localEulerAngles.z);
        Scene.OffStage(Scene.Cpu(3));
        Assert.True(Scene.RunUntil(() => !Scene.Cpu(3).IsStage, 2f));
        Host.RunFrame();
        // A tag whose rival is out is hidden on the next frame.
        Assert.False(tags[2].gameObject.activeSelf);
    }

    /// <summary>
    /// DoShake(1) must move the camera's local pose over 0.01 within 0.2 s, then return it exactly
    /// to the starting pose by 0.7 s.
    /// </summary>
    [Fact]
    public void Camera_ShakeMovesThePoseAndSettlesBack()
    {
        var gm = Scene.Round();
        var pose = Camera.main.transform.localPosition;
        gm.cam.DoShake(1);
        Host.Run(0.2f);
        Assert.True(Vector3.Distance(pose, Camera.main.transform.localPosition) > 0.01f);
        Host.Run(0.5f);
        Assert.Equal(pose, Camera.main.transform.localPosition);
    }

    [Fact]
    public void Analytics_RankUpPauseAndResumeReachTheServices()
    {
        var gm = Scene.Round();
        // 95 exp plus the 10 a lost round gives makes 105, past the 100 shown as the bar's top, so
        // both rank-up events fire with rank 1.
        gm.UserData.AddExp(95);
        Scene.OffStage(gm.pm.PlayerCtrl);
        Assert.True(Scene.RunUntil(() => gm.State == GameState.Result, 3f));
        Assert.Contains(Host.Logs, l => l.Contains("AnalyticsEvent.LevelUp(1)"));
        Assert.Contains(Host.Logs, l => l.Contains("FB.LogAppEvent(Rank Up) rank=1"));
        // Pausing stores Pause Screen as the last screen, and resuming sends the Day 1 place event
        // with that value and sets the sent flag.
        Scene.Do("pause");
        Assert.Equal("Pause Screen", Core.Prefs.GetString("FacebookAnalyticsFirstDataLastScreen"));
        Scene.Do("resume");
        Assert.Contains(Host.Logs, l => l.Contains("FB.LogAppEvent(Day 1 Play Place) place=Pause Screen"));
        Assert.True(Core.Prefs.GetBool("FacebookAnalyticsFirstDataSent"));
    }

    /// <summary>
    /// ClearData puts the name back to PLAYER even after Ann is typed, and leaves the prefs file
    /// empty. RankTest then fills the table with CPU1 first and PLAYER eighth, and NextGame is up
    /// after 3.5 s.
    /// </summary>
    [Fact]
    public void DebugPanel_ClearDataWipesAndRankTestFillsTheTable()
    {
        var gm = Scene.Game();
        Scene.Do("type Ann");
        Scene.Do("click ClearData");
        Assert.Equal("PLAYER", gm.UserData.GetName());
        Assert.Equal("", System.IO.File.ReadAllText(Scene.PrefsFile));
        Scene.Do("click RankTest");
        Host.Run(3.5f);
        Assert.Contains("CPU1", Scene.Text("1st").text);
        Assert.Contains("PLAYER", Scene.Text("8th").text);
        Assert.True(Scene.Shown("NextGame"));
    }

    /// <summary>
    /// Scene 1 with LoadBomb holds one meat and one bomb. After the first Reset, meat and bomb body
    /// are back within 0.4 s, and 5.5 s later the blast hides the meat again. A second Reset
    /// restores the meat to (2,0.25,0) at once and the bomb body to height 3.
    /// </summary>
    [Fact]
    public void BombScene_ExplodesHidesTheMeatAndResets()
    {
        Scene.Open(1);
        SceneBuilder.LoadBomb();
        var meat = Host.All<Rigidbody>().Single(r => r.CompareTag("Item")).gameObject;
        var bomb = Host.All<BombHandler>().Single();
        Host.Run(5.1f);
        Scene.Do("click Reset");
        Host.Run(0.4f);
        Assert.True(meat.activeSelf && bomb.transform.GetChild(0).gameObject.activeSelf);
        Host.Run(5.5f);
        Assert.False(meat.activeSelf);
        Scene.Do("click Reset");
        Assert.True(meat.activeSelf);
        Assert.Equal(new Vector3(2, 0.25f, 0), meat.transform.position);
        Assert.True(bomb.gameObject.activeSelf);
        Assert.Equal(3f, bomb.transform.GetChild(0).position.y, 2);
    }

    [Fact]
    public void Pools_HandOutActiveElementsAndKeepSparesInactive()
    {
        Scene.Open(1);
        Host.Load(() => { });
        var prefab = new GameObject("prefab");
        int initialized = 0;
        // Two copies are made up front, so initialized is 2 before any Get.
        var pool = new Core.Utilities.AutoGameObjectPrefabPool(prefab, go => initialized++, null, 2);
        Assert.Equal(2, initialized);
        var a = pool.Get();
        Assert.True(a.activeSelf);
        Assert.NotSame(prefab, a);
        pool.ReturnToPool(a);
        Assert.False(a.activeSelf);
        // a was returned, so two spares remain. Three Gets use both spares and build one more,
        // which makes initialized 3.
        pool.Get(); pool.Get(); pool.Get();
        Assert.Equal(3, initialized);
        // The component pool's Get applies the given action, and ReturnToPool deactivates the
        // component's object. With one spare, the next Get hands back the same instance.
        var comps = new Core.Utilities.UnityComponentPool<Rigidbody>(() => new GameObject("c").AddComponent<Rigidbody>(), 1);
        var c = comps.Get(r => r.mass = 5);
        Assert.True(c.gameObject.activeSelf);
        Assert.Equal(5f, c.mass);
        comps.ReturnToPool(c);
        Assert.False(c.gameObject.activeSelf);
        Assert.Same(c, comps.Get());
    }

    /// <summary>
    /// Records GetInput once per frame. The test reads moves[1] as the press, [2] as the move and
    /// [3] as the release, so each Host mouse call must advance exactly one frame after the first
    /// RunFrame.
    /// </summary>
    class InputProbe : MonoBehaviour
    {
        public Core.InputService input;
        public List<Core.Move> moves = new List<Core.Move>();
        void Update() { moves.Add(input.GetInput()); }
    }

    [Fact]
    public void InputService_ReportsDragsAndMapsScreenPointsOntoThePlane()
    {
        Scene.Game();
        var go = new GameObject("input");
        var input = go.AddComponent<Core.InputService>();
        var probe = go.AddComponent<InputProbe>();
        probe.input = input;
        Host.RunFrame();
        Host.MouseDown(100, 500);
        Host.MouseMove(200, 500);
        Host.MouseUp();
        Assert.True(probe.moves[1].pressed);
        // A 100-pixel move gives dx 1.5 and vx 90, so vx is 60 times dx here. On the release
        // frame, dx is back to 0.
        Assert.Equal(1.5f, probe.moves[2].dx, 3);
        Assert.Equal(90f, probe.moves[2].vx, 1);
        Assert.True(probe.moves[3].released);
        Assert.Equal(0f, probe.moves[3].dx);
        // The screen point is mapped onto the z = 0 plane. Projecting the result back with the
        // main camera must land on the same pixel, 300,700, to within rounding.
        var world = input.GetWorldPositionOnPlane(new Vector3(300, 700, 0));
        Assert.Equal(0f, world.z, 3);
        var back = Camera.main.WorldToScreenPoint(world);
        Assert.Equal(300f, back.x, 0);
        Assert.Equal(700f, back.y, 0);
    }
}
