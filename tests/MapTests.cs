/*
 * Tests map travel, repair and event points, and random map generation, mostly on one fixed saved
 * run. KnownRun.Save writes that run through Play.SaveRun. Continue loads it past the guide and
 * clicks map mode so the saved run resumes, and Fly clicks a point and waits for what opens there.
 * The third value of a mapMessage row is the point kind: -1 start, 0 boss, 2 fight, 3 repair, 4
 * event. mapConnect row i lists the points reachable from i, and the second value is the y
 * position used to find a point's layer.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// A saved run (mode gm, 10 coins, 50/100 hull) on a known map: 0 home -> 1 fight, 2 repair, 3 event -> 4 boss.
static class KnownRun
{
    /// <summary>
    /// haveSaveData is the saved mode (0 map, 1 endless) and turns -1 when a run ends.
    /// Enumerable.Range(13, 15) is 13 through 27, not 13 to 15.
    /// </summary>
    public static void Save(int gm)
    {
        // Five points but four mapConnect rows, since the boss at point 4 links nowhere; the start
        // reaches points 1, 2 and 3, and each of those reaches only the boss.
        Play.SaveRun(("haveSaveData", gm), ("planeBloodNow", 50), ("enemyBossHandPool", Enumerable.Range(0, 13).ToList()),
            ("enemyBossPassivePool", Enumerable.Range(13, 15).ToList()), ("eventPool", new List<int> { 0, 1, 2, 3, 4 }), ("allPointNum", 5),
            ("mapMessage", new List<int[]> { new[] { 0, -550, -1 }, new[] { -200, -200, 2 }, new[] { 0, -200, 3 }, new[] { 200, -200, 4 }, new[] { 0, 550, 0 } }),
            ("mapConnect", new List<int[]> { new[] { 1, 2, 3 }, new[] { 4 }, new[] { 4 }, new[] { 4 } }),
            ("mapPointInteractable", new[] { true, true, true, true, true }), ("shopHuai", new[] { 0, 1, 2, -2, -2 }));
    }

    // Continues the saved run from the start screen; more writes over the save first.
    public static void Continue(int gm = 0, System.Action more = null)
    {
        Play.StartPastGuide(() =>
        {
            Save(gm);
            // more runs after Save, so its keys overwrite the run's defaults.
            more?.Invoke();
        });
        // With a run saved, the map button resumes it rather than starting a new run.
        Play.Click("start/map");
    }

    // Flies to point i of the map and waits for what is there.
    public static void Fly(int i)
    {
        Play.Click("game/map/points/mapPoint" + i);
        // 2.5 seconds covers the flight between points and the opening of the destination panel.
        Play.Wait(2.5f);
    }

    /// <summary>
    /// Writes one key with default ES3 settings, the same store Play.SaveRun uses, so inside a save
    /// callback it overrides a default.
    /// </summary>
    public static void Put<T>(string key, T value) => ES3.Save(key, value, new ES3Settings());
}

public class MapTests
{
    [Fact]
    public void TravelGoesOnlyToAConnectedPointGainingExpAndStepsThenOpensTheShop()
    {
        // With expNow 1 and universeStepNum 4, one step's exp fills LV1's 2 and lands at LV2(0/4),
        // and the step count becomes 5.
        KnownRun.Continue(0, () =>
        {
            KnownRun.Put("expNow", 1);
            KnownRun.Put("universeStepNum", 4);
        });
        // The boss at point 4 is not linked from point 0, so this click does nothing: the plane
        // stays at 0 and no input blocker is raised.
        KnownRun.Fly(4);
        Assert.Equal(0, Play.Game.mapPlanePosition);
        Assert.False(Play.Active("game/cantTouch"));

        Play.Click("game/map/points/mapPoint1");
        // cantTouch covers the screen during the flight, so no second point can be clicked
        // mid-way.
        Assert.True(Play.Active("game/cantTouch"));
        Play.Wait(2.5f);
        Assert.Equal(1, Play.Game.mapPlanePosition);
        Assert.Equal("LV2(0/4)", Play.Text("game/data/level"));
        Assert.Equal(5, Play.Game.universeStepNum);
        Assert.Equal(1, Play.Game.growStep);
        Assert.True(Play.Active("game/business"));
        Assert.False(Play.Active("game/map"));
        // Arriving at a fight point sets enemyTypeNow to that point's kind, 2, and disables the
        // visited point's button.
        Assert.Equal(2, Play.Game.enemyTypeNow);
        Assert.False(Play.Game.mapPointNode[1].GetComponent<UnityEngine.UI.Button>().interactable);
        Play.NoErrors();
    }

    [Theory]
    [InlineData("small", 70, 0)]
    [InlineData("big", 50, 1)]
    [InlineData("leave", 50, 0)]
    public void RepairMendsTheHullOrGivesAWingUpgradeOrLeaves(string choice, int blood, int wingUpgrades)
    {
        KnownRun.Continue();
        KnownRun.Fly(2);
        // The small repair label fills smallRepairDes with 20, the amount it heals: 50 + 20 gives
        // 70.
        Assert.Equal(Tools.tools.getLocalString("smallRepairDes", new[] { "{0}" }, new[] { "20" }), Play.Text("game/repair/small"));

        Play.Click("game/repair/" + choice);
        // The big choice shows a reward panel for its wing upgrade; the panel is waited on and
        // clicked away before the checks.
        if (wingUpgrades > 0)
        {
            Assert.True(Play.Active("game/reward"));
            Play.Wait(0.5f);
            Play.Click("game/reward");
        }
        Assert.False(Play.Active("game/repair"));
        Assert.Equal(blood + "/100", Play.Text("game/data/blood/num"));
        // The second value of each wingEffect row is summed, so one upgrade gives 1.
        Assert.Equal(wingUpgrades, Play.Game.wingEffect.Sum(w => w[1]));
        Assert.Equal(blood, Play.Saved<int>("planeBloodNow"));
        // After leaving, hull and position are already in the save.
        Assert.Equal(2, Play.Saved<int>("mapPlanePosition"));
        Play.NoErrors();
    }

    [Fact]
    public void EventShowsItsAnswersAndAnAnswerPaysItsCostForItsEffect()
    {
        KnownRun.Continue();
        KnownRun.Fly(3);
        Assert.Equal(Tools.tools.getLocalString("eventDes0"), Play.Text("game/event/des"));
        // answer2's label fills {life0} with 10 and {1} with 5. It costs 10 hull and gives 5
        // coins, so 50/100 becomes 40/100 and 10 coins become 15.
        Assert.Equal(Tools.tools.getLocalString("eventAnswer0_1", new[] { "{life0}", "{1}" }, new[] { "10", "5" }), Play.Text("game/event/answer2"));

        Play.Click("game/event/answer2");
        Assert.False(Play.Active("game/event"));
        Assert.Equal("15", Play.Text("game/data/coin"));
        Assert.Equal("40/100", Play.Text("game/data/blood/num"));
        Assert.Equal(15, Play.Saved<int>("coinNum"));
        // Using one event saves eventIndex as 1.
        Assert.Equal(1, Play.Saved<int>("eventIndex"));
        Play.NoErrors();
    }

    // Start: 10 coins, 50/100 hull; what an answer costs and gives, and whether the event stays open.
    // Random amounts (effects 9 and 10) are made certain: Random.Range(0, 1) is 0.
    [Theory]
    [InlineData(0, "answer1", 10, 8, 50, 100, 1, false)]   // coins for a ticket
    [InlineData(0, "answer1", 1, 1, 50, 100, 0, true)]     // too few coins: nothing
    [InlineData(0, "answer3", 10, 10, 50, 100, 0, false)]  // free, nothing
    [InlineData(1, "answer1", 10, 10, 50, 90, 1, false)]   // max hull for a wing upgrade
    [InlineData(1, "answer2", 2, 0, 50, 100, 0, false)]    // loses at most 3 coins, finds some
    [InlineData(2, "answer2", 10, 10, 50, 100, 1, false)]  // a random ticket
    [InlineData(3, "answer3", 10, 10, 45, 100, 0, false)]  // hull for some tickets
    [InlineData(4, "answer2", 10, 10, 50, 110, 0, false)]  // more max hull
    public void EventAnswersPayTheirCostAndGiveTheirEffect(int id, string answer, int coins, int coinsAfter, int hull, int max, int gains, bool open)
    {
        KnownRun.Continue(0, () =>
        {
            // The pool holds only the event under test, so point 3 always shows it.
            KnownRun.Put("eventPool", new List<int> { id });
            KnownRun.Put("coinNum", coins);
        });
        // Setting the second value of effects 9 and 10 to 1 in the shared config makes their
        // random range hold only 0, as the comment above says.
        foreach (int[] effect in Tools.tools.eventConfig.Values.SelectMany(e => e.answerEffect).Where(e => e[0] == 9 || e[0] == 10))
        {
            effect[1] = 1;
        }
        KnownRun.Fly(3);
        Play.Click("game/event/" + answer);
        // Answers that grant a ticket or upgrade open the reward panel first; it is dismissed
        // before the counts are read.
        if (Play.Active("game/reward"))
        {
            Play.Wait(0.5f);
            Play.Click("game/reward");
        }
        Assert.Equal(open, Play.Active("game/event"));
        Assert.Equal(coinsAfter.ToString(), Play.Text("game/data/coin"));
        Assert.Equal(hull + "/" + max, Play.Text("game/data/blood/num"));
        // gains counts wing upgrades and tickets together, since some answers give one and some
        // the other.
        Assert.Equal(gains, Play.Game.wingEffect.Sum(w => w[1]) + Play.Game.ticket.Sum(t => t[1]));
        Play.NoErrors();
    }

    [Fact]
    public void NewMapsConnectEachLayerForwardToTheBoss()
    {
        Play.NewRun(0);
        gameControl g = Play.Game;
        // Fifty createMap calls on one run cover many random layouts, each checked in full.
        for (int n = 0; n < 50; n++)
        {
            g.createMap();
            Assert.Equal(g.allPointNum, g.mapMessage.Count);
            Assert.Equal(g.allPointNum - 1, g.mapConnect.Count);
            Assert.Equal(-1, g.mapMessage[0][2]);
            Assert.Equal(0, g.mapMessage[g.allPointNum - 1][2]);
            // kinds is indexed by layer 0 to 9. A value of -9 marks a layer whose kind may vary;
            // any other value is the only kind allowed there, such as layer 1 only fights (2),
            // layer 8 only repairs (3) and layer 9 the boss (0).
            int[] kinds = { -1, 2, -9, -9, 1, -9, -9, -9, 3, 0 };
            for (int i = 1; i < g.allPointNum; i++)
            {
                // from lists the earlier points that link to i. It must be non-empty, and each of
                // them lies exactly one layer below, so links never skip or go back a layer.
                List<int> from = Enumerable.Range(0, i).Where(f => g.mapConnect[f].Contains(i)).ToList();
                Assert.NotEmpty(from);
                Assert.All(from, f => Assert.Equal(Layer(g, i) - 1, Layer(g, f)));
                // Every point before the boss links forward to something, so no path dead-ends.
                Assert.NotEmpty(g.mapConnect[i - 1]);
                Assert.True(kinds[Layer(g, i)] == -9 || kinds[Layer(g, i)] == g.mapMessage[i][2], "point " + i);
            }
        }
        Play.NoErrors();
    }

    /// <summary>
    /// y runs from -550 to 550 across layers 1100/9 apart. y -550 gives layer 0, y 550 gives 9, and
    /// y 0 gives 4.5, which Math.Round takes to the even 4.
    /// </summary>
    static int Layer(gameControl g, int i) => (int)System.Math.Round((g.mapMessage[i][1] + 550) / (1100f / 9));
}
