/*
 * Runs whole games through gameControl. It checks what a new run shows in each mode, saving and
 * resuming a run across a world reload, pause, the end-of-run rewards and records, and the hull,
 * shield and coin arithmetic. Tests build state with Play.NewRun or with KnownRun's fixed saved
 * map, drive clicks or call gameControl methods directly, then read both the screen and the ES3
 * save.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class RunTests
{
    [Theory]
    [InlineData(0, "200/200")]
    [InlineData(1, "100/100")]
    public void NewRunShowsMapShopCoinsLevelHullAndTitle(int mode, string hull)
    {
        // NewRun declines the ad, so the run starts at 1 coin; the saved stepNumHigh 3 is taken up
        // as saveStepNum.
        Play.NewRun(mode, () => KnownRun.Put("stepNumHigh", 3));
        Assert.False(Play.Active("start"));
        Assert.Equal(3, Play.Game.saveStepNum);
        Assert.False(Play.Active("game/startAds"));
        Assert.Equal(mode, Play.Game.gameMode);
        Assert.Equal(Play.Game.allPointNum, Play.Find("game/map/points").transform.childCount);
        // The map is random, so only its size is bounded and matched against the spawned point
        // buttons.
        Assert.True(Play.Game.allPointNum >= 16);
        Assert.Equal("1", Play.Text("game/data/coin"));
        Assert.Equal("LV1(0/2)", Play.Text("game/data/level"));
        // Map mode (0) starts with 200 hull and endless (1) with 100.
        Assert.Equal(hull, Play.Text("game/data/blood/num"));
        Assert.Equal(Tools.tools.getLocalString("title", new[] { "{0}" }, new[] { "1" }), Play.Text("game/data/title"));
        // [..3] is a C# range over slots 0 to 2; only those are checked as real huai ids.
        Assert.All(Play.Game.shopHuai[..3], id => Assert.InRange(id, 0, Tools.tools.huaiConfig.Count - 1));
        Assert.True(Play.Game.fightBgm.isPlaying);
        Assert.False(Play.Home.homeBgm.isPlaying);
        Play.NoErrors();
    }

    [Fact]
    public void RunIsSavedAndContinuedAfterARestart()
    {
        Play.NewRun(1);
        gameControl g = Play.Game;
        g.mapMessage[1][2] = 3; // a repair on the first step, where the run is saved without a fight
        // The map is serialised before the flight, so the reloaded one can be compared by value.
        string map = Newtonsoft.Json.JsonConvert.SerializeObject(g.mapMessage);
        int[] shop = g.shopHuai[..3];
        KnownRun.Fly(1);
        Play.Click("game/repair/leave");

        // Unlike Play.Start, this sets no new save folder, so the reloaded scene reads the run
        // saved above.
        World.Reset();
        World.Load(Path.Combine(AppContext.BaseDirectory, "scene.json"));
        Play.Click("start/map");
        g = Play.Game;
        Assert.Equal(1, g.gameMode);
        Assert.Equal(map, Newtonsoft.Json.JsonConvert.SerializeObject(g.mapMessage));
        Assert.Equal(shop, g.shopHuai[..3]);
        Assert.Equal(1, g.mapPlanePosition);
        Assert.False(g.mapPointNode[1].GetComponent<UnityEngine.UI.Button>().interactable);
        // The repair step still gave one step of exp: LV1(1/2).
        Assert.Equal("LV1(1/2)", Play.Text("game/data/level"));
        Assert.Equal("1", Play.Text("game/data/coin"));
        Assert.Equal("100/100", Play.Text("game/data/blood/num"));
        Play.NoErrors();
    }

    [Fact]
    public void PauseContinuesGoesBackToTheStartAndGivesUp()
    {
        KnownRun.Continue();
        Play.Click("game/pause");
        Assert.True(Play.Active("game/paused"));
        Assert.Equal(0, Time.timeScale);
        Play.Click("game/paused/continue");
        Assert.False(Play.Active("game/paused"));
        Assert.Equal(1, Time.timeScale);

        Play.Click("game/pause");
        Play.Click("game/paused/back");
        Play.Wait(1.5f);
        Assert.True(Play.Active("start"));
        Assert.False(Play.Active("game"));
        Assert.True(Play.Home.homeBgm.isPlaying);
        // Going back keeps the run: haveSaveData stays 0, and the map button below resumes it.
        Assert.Equal(0, Play.Saved<int>("haveSaveData"));

        Play.Click("start/map");
        Play.Click("game/pause");
        Play.Click("game/paused/giveUp");
        Play.Wait(0.5f);
        Assert.Equal(Tools.tools.getLocalString("loss"), Play.Text("game/end/result"));
        // Giving up ends the run as a loss and sets haveSaveData to -1.
        Assert.Equal(-1, Play.Saved<int>("haveSaveData"));
        Play.NoErrors();
    }

    // The run ends 4 steps into universe 3: a win on the last boss (map mode, at the highest step, 2) or a loss at 0 hull (endless).
    [Theory]
    [InlineData(0, true, "win", "stepNumHigh", "start/stepHigh", 3, 345, 49)]
    [InlineData(1, false, "loss", "endlessHigh", "start/endlessHigh", 3, 45, 48)]
    public void EndOfRunGivesMeatSavesTheRecordAndGoesBackToTheStart(int mode, bool win, string result, string record, string recordText, int high, int meat, int book)
    {
        // universeNum 3 with universeStepNum 4 puts the run at its last step. haveAdsReborn true
        // lets zero hull end the run directly. saveStepNum and stepNumHigh at 2 sit one below the
        // record this run sets.
        KnownRun.Continue(mode, () =>
        {
            KnownRun.Put("universeNum", 3);
            KnownRun.Put("universeStepNum", 4);
            KnownRun.Put("haveAdsReborn", true);
            KnownRun.Put("saveStepNum", 2);
            KnownRun.Put("stepNumHigh", 2);
        });
        if (win)
        {
            // endGame(true, 2) wins directly; the loss case takes 50 from the saved 50 hull
            // through changeBlood.
            Play.Game.endGame(true, 2);
        }
        else
        {
            Play.Game.changeBlood(0, 50);
        }
        Play.Wait(10);
        Assert.Equal(Tools.tools.getLocalString(result), Play.Text("game/end/result"));
        Assert.Equal("+" + meat, Play.Text("game/end/meat"));
        Assert.True(Play.Active("game/end/best"));
        // The record becomes 3, one above the saved 2, and meat is paid: 345 for the map win and
        // 45 for the endless loss.
        Assert.Equal(high, Play.Saved<int>(record));
        Assert.Equal(meat, Play.Saved<int>("meat"));
        Assert.Equal(-1, Play.Saved<int>("haveSaveData"));

        Play.Click("game/end");
        Play.Wait(1.5f);
        Assert.True(Play.Active("start"));
        Assert.False(Play.Active("game"));
        Assert.Equal(high.ToString(), Play.Text(recordText));
        Assert.Equal(meat.ToString(), Play.Text("start/meat"));
        // The book lists 49 where stepNumHigh became 3 and 48 in the endless case, where only
        // endlessHigh changed.
        Assert.Equal(book, Play.Find("book/content").transform.childCount);
        Play.NoErrors();
    }

    [Fact]
    public void ProtectAbsorbsAndChangeBloodTakesArmourCapsRepairsAndEndsTheRunAtZero()
    {
        KnownRun.Continue();
        gameControl g = Play.Game;
        // changeProtect(1, n) adds shield and (0, n) removes it: 2, then 1 shown on the plane,
        // then 0 hides the node.
        g.changeProtect(1, 2);
        Assert.True(g.protectNode.activeSelf);
        g.changeProtect(0, 1);
        Assert.Equal("1", Play.Text("game/fight/plane/protect"));
        g.changeProtect(0, 1);
        Assert.False(g.protectNode.activeSelf);
        // With half damage reduction a 40 hit takes 20, so 50 becomes 30.
        g.damageReduceRatio = 0.5f;
        Assert.True(g.changeBlood(0, 40));
        Assert.Equal(30, g.planeBloodNow);
        // Mode 1 heals, capped at max: 30 + 500 gives 100.
        Assert.True(g.changeBlood(1, 500));
        Assert.Equal(100, g.planeBloodNow);
        // Mode 2 changes max hull: -20 makes it 80 and brings current down to 80.
        g.changeBlood(2, -20);
        Assert.Equal("80/80", Play.Text("game/data/blood/num"));
        // The 30 hit takes 15 (80 to 65), and a heal of -1 then restores full hull, 80.
        g.changeBlood(0, 30);
        g.changeBlood(1, -1);
        Assert.Equal(80, g.planeBloodNow);

        // Damage past current hull stops at 0, returns true and freezes time for the rebirth
        // offer.
        Assert.True(g.changeBlood(0, 1000));
        Assert.False(g.changeBlood(0, 10)); // a second hit in the same frame does nothing
        Assert.Equal(0, g.planeBloodNow);
        Assert.Equal(0, Time.timeScale);
        // Exactly one root child is a dialog whose name text is the deadAds prompt; the end panel
        // stays hidden while it is open.
        Assert.Single(World.root.transform.Cast<Transform>(), t => t.Find("name")?.GetComponent<TMPro.TextMeshProUGUI>()?.text == Tools.tools.getLocalString("deadAds"));
        Assert.False(Play.Active("game/end"));

        // Declining leaves hull at 0, restores time and sets haveSaveData to -1.
        Play.Click("ask/no");
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(0, g.planeBloodNow);
        Assert.Equal(-1, Play.Saved<int>("haveSaveData"));
        Play.NoErrors();
    }
}
