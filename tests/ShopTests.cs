/*
 * Exercises the in-run shop and its slots: buying, merging three alike into a higher star,
 * renewing, buying exp, locking, the level-odds dialog, dragging onto the plane or the garbage,
 * choosing sides, and the long-press info panel. Run.Shop writes a known map save through
 * Play.SaveRun and flies to the first fight so the shop is open. Slots and Codes convert between
 * the id * 10 + stars codes in the test data and the [id, stars] pairs gameControl holds. Rule
 * tests call changeCoin, changeExp, initShop and saveBattleMessage directly and check screen and
 * save.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// A saved map run with a known state, continued from the start screen and flown to the fight at
// map point 1, so that its shop is open. Each (key, value) given replaces the default of that key.
static class Run
{
    public static void Shop(params (string key, object value)[] state)
    {
        // stepNumHigh 6 goes first, so a stepNumHigh in state overrides it when SaveRun applies
        // the changes in order.
        Play.StartPastGuide(() => Play.SaveRun(state.Prepend(("stepNumHigh", 6)).ToArray()));
        Play.Click("start/map");
        Play.Click("game/map/points/mapPoint1");
        // 2.6 seconds covers the flight to point 1 and the shop opening.
        Play.Wait(2.6f);
        Assert.True(Play.Active("game/business"));
    }

    // n slots; each number given is a huai as id * 10 + stars, -1 an empty slot.
    public static int[][] Slots(int n, params int[] huai) =>
        Enumerable.Range(0, n).Select(i => i < huai.Length && huai[i] != -1 ? new[] { huai[i] / 10, huai[i] % 10 } : new[] { -1, -1 }).ToArray();

    /// <summary>
    /// The inverse of Slots: [4, 2] becomes 42 and an empty [-1, -1] becomes -1.
    /// </summary>
    public static int[] Codes(int[][] slots) => slots.Select(s => s[0] == -1 ? -1 : s[0] * 10 + s[1]).ToArray();

    // A tap on the i-th child of the object at path (clones share their prefab's name), or on its child at sub.
    public static void Tap(string path, int i, string sub = null)
    {
        // GetChild picks by position, because clones share a name that a path lookup cannot tell
        // apart.
        Transform t = Play.Find(path).transform.GetChild(i);
        Assert.True(World.Click((sub == null ? t : t.Find(sub)).gameObject), "click not taken: " + path + " " + i);
    }

    // The dialog of Tools.setADialog, the last object under the root.
    public static void Answer(string button) => Tap("", World.root.transform.childCount - 1, button);
}

public class ShopTests
{
    [Fact]
    public void BuyingPaysThePriceAndThreeAlikeMakeATwoStar()
    {
        // Slots 0 to 2 sell huai 0 at 1 coin. With stepNumHigh 2, shop3 is locked, so clicking it
        // leaves 10 coins and the slot stays.
        Run.Shop(("shopHuai", new[] { 0, 0, 0, 4, 8 }), ("stepNumHigh", 2));
        Play.Click("game/business/shop3"); // locked below step 3: sells nothing
        Assert.Equal("10", Play.Text("game/data/coin"));
        Assert.True(Play.Active("game/business/shop3"));

        Play.Click("game/business/shop0");
        Assert.Equal("9", Play.Text("game/data/coin"));
        Assert.False(Play.Active("game/business/shop0"));
        // The first buy lands in rest slot 0 as a one-star, code 1.
        Assert.Equal(new[] { 1, -1, -1, -1, -1 }, Run.Codes(Play.Game.restHuai));
        Play.Click("game/business/shop1");
        Play.Click("game/business/shop2");
        Play.Wait(0.3f);

        // After the third buy and the short wait, the three one-stars are one two-star (code 2) in
        // rest slot 2, and 10 - 3 leaves 7 coins.
        Assert.Equal(new[] { -1, -1, 2, -1, -1 }, Run.Codes(Play.Game.restHuai));
        Assert.True(Play.Active("game/business/rest2/head/star2"));
        Assert.False(Play.Active("game/business/rest0/head/face"));
        Assert.Equal("7", Play.Text("game/data/coin"));
        Play.NoErrors();
    }

    [Fact]
    public void RenewingTheShopCostsTwoCoinsAndDrawsByLevel()
    {
        // The renew costs 2 of the 3 coins, leaving 1, and at LV1 every drawn huai is quality 0.
        Run.Shop(("shopHuai", new[] { 4, 5, 8, 11, 15 }), ("coinNum", 3));

        Play.Click("game/business/renew");

        Assert.Equal("1", Play.Text("game/data/coin"));
        Assert.All(Play.Game.shopHuai, id => Assert.Equal(0, Tools.tools.huaiConfig[id].quality));
        Assert.Equal(Tools.tools.getLocalString(Tools.tools.huaiConfig[Play.Game.shopHuai[4]].huaiName), Play.Text("game/business/shop4/name"));
        // shop4 shows the drawn huai's localized name and a price of 1.
        Assert.Equal("1", Play.Text("game/business/shop4/price"));
        Play.NoErrors();
    }

    [Fact]
    public void BuyingExpRaisesTheLevel()
    {
        Run.Shop();
        // SaveRun's expNow 0 is 1 after the flight's step.
        Assert.Equal("LV1(1/2)", Play.Text("game/data/level"));

        // buyExp costs 4 coins and gives 4 exp: 1 + 4 = 5, which fills LV1's 2 and leaves
        // LV2(3/4).
        Play.Click("game/business/buyExp");

        Assert.Equal("6", Play.Text("game/data/coin"));
        Assert.Equal("LV2(3/4)", Play.Text("game/data/level"));
        Assert.Equal(2, Play.Game.level);
        Play.NoErrors();
    }

    [Fact]
    public void ALockedShopIsKeptWhenTheRunGoesBackToTheMap()
    {
        // The saved ticket [8, 1] is the one used below; using it goes back to the map.
        Run.Shop(("shopHuai", new[] { 4, 5, 8, 11, 15 }), ("ticket", new[] { new[] { 8, 1 } }));

        Play.Click("game/business/lock");
        Assert.True(Play.Active("game/business/lock/on"));
        Assert.False(Play.Active("game/business/lock/off"));
        Play.Click("game/business/ticketBag");
        Run.Tap("game/ticket/scroll/view/content", 0, "use");
        Play.Wait(1.5f);

        Assert.True(Play.Active("game/map"));
        Assert.False(Play.Active("game/business"));
        Assert.Empty(Play.Game.ticket);
        Assert.True(Play.Game.lockShopState);
        // With the lock on, the shop keeps its five ids across the return to the map.
        Assert.Equal(new[] { 4, 5, 8, 11, 15 }, Play.Game.shopHuai);
        Play.NoErrors();
    }

    [Fact]
    public void TheLevelAskShowsTheShopOddsOfEachLevel()
    {
        Run.Shop();

        Play.Click("game/business/levelAsk");

        Assert.True(Play.Active("ask"));
        string[] lines = Play.Text("ask/des").Split('\n');
        Assert.Equal(new[] { Tools.tools.getLocalString("levelAsk"), "LV1:100%/0%/0%/0%" }, lines.Take(2));
        // At LV6 the odds for qualities 0 to 3 are 30/30/30/10.
        Assert.Equal("LV6:30%/30%/30%/10%", lines[6]);
        Play.NoErrors();
    }

    // A player holds at most 11 huai: held at three stars, 11 of the quality-3 huai a new player has unlocked
    // leave one for the draw of a quality-3 slot (one in ten at LV6), which would otherwise never end.
    [Fact]
    public void TheDrawEndsForAPlayerHoldingEveryUnlockedHuaiOfAQualityButOneAtThreeStars()
    {
        // A plain start loads the config so the unlocked quality-3 ids can be read before the shop
        // save is built.
        Play.Start();
        int[] unlocked = Tools.tools.huaiConfig.Values.Where(h => h.quality == 3 && h.unlock == 0).Select(h => h.id).ToArray();
        // Eleven are held at three stars: six on the plane and five in rest.
        int[] held = unlocked.Take(11).Select(id => id * 10 + 3).ToArray();
        Assert.True(unlocked.Length > held.Length, "every unlocked quality-3 huai held: the draw never ends");
        Run.Shop(("stepNumHigh", 0), ("planeHuai", Run.Slots(6, held[..6])), ("restHuai", Run.Slots(5, held[6..])));
        // changeExp(100) takes the level to its cap of 6, where a slot is quality 3 one time in
        // ten.
        Play.Game.changeExp(100);

        // Sixty renews give 180 draws from slots 0 to 2, enough for quality-3 draws to appear.
        int[] drawn = Enumerable.Range(0, 60).SelectMany(i => { Play.Game.initShop(true); return Play.Game.shopHuai[..3]; }).ToArray();

        int[] quality3 = drawn.Where(id => Tools.tools.huaiConfig[id].quality == 3).ToArray();
        Assert.NotEmpty(quality3);
        // No quality-3 huai drawn is one already held at three stars.
        Assert.All(quality3, id => Assert.DoesNotContain(id * 10 + 3, held));
        Play.NoErrors();
    }
}

public class ArrangeTests
{
    [Fact]
    public void DraggingMovesAHuaiOntoThePlaneAndTheGarbageSellsOne()
    {
        // Rest holds code 1 (huai 0, one star) and 42 (huai 4, two stars).
        Run.Shop(("restHuai", Run.Slots(5, 1, 42)));

        // Dropping at (260, 660) moves the huai to plane slot 0 and shows its face; faceYoke[0][0]
        // then reads 100.
        Play.Drag("game/business/rest0/head", 260, 660);
        Assert.Equal(new[] { 1, -1, -1, -1, -1, -1 }, Run.Codes(Play.Game.planeHuai));
        Assert.Equal(new[] { -1, 42, -1, -1, -1 }, Run.Codes(Play.Game.restHuai));
        Assert.True(Play.Active("game/business/plane0/head/face"));
        Assert.Equal(100, Play.Game.faceYoke[0][0]);

        // (360, 1020) is the garbage: selling the two-star huai 4 shows +4 and raises 10 coins to
        // 14.
        Play.Drag("game/business/rest1/head", 360, 1020);
        Assert.Equal("+4", Play.Text("game/business/garbage"));
        Assert.False(Play.Active("game/business/garbage"));
        Assert.Equal(new[] { -1, -1, -1, -1, -1 }, Run.Codes(Play.Game.restHuai));
        Assert.Equal("14", Play.Text("game/data/coin"));
        Play.NoErrors();
    }

    [Fact]
    public void TappingAnAttachedHuaiChoosesTheSideItFeeds()
    {
        // Huai 5 at one star on plane slot 0 starts with side 5.
        Run.Shop(("planeHuai", Run.Slots(6, 51)));
        Assert.Equal(new[] { 5 }, Play.Game.planeSide[0]);

        Play.Click("game/business/plane0/head");
        Assert.True(Play.Active("game/chooseSide"));
        Assert.False(Play.Active("game/chooseSide/side0"));
        Assert.True(Play.Active("game/chooseSide/side8"));
        // Choosing side8 stores side 2, and the shown sidepoint moves from 5 to 2.
        Play.Click("game/chooseSide/side8");

        Assert.False(Play.Active("game/chooseSide"));
        Assert.Equal(new[] { 2 }, Play.Game.planeSide[0]);
        Assert.True(Play.Active("game/business/plane0/head/sidepoint2"));
        Assert.False(Play.Active("game/business/plane0/head/sidepoint5"));
        Play.NoErrors();
    }

    [Fact]
    public void ALongPressShowsTheHuaiMessage()
    {
        // Code 21 is huai 2 at one star.
        Run.Shop(("restHuai", Run.Slots(5, 21)));

        Play.Down("game/business/rest0/head");
        // Holding 0.3 seconds counts as a long press. The atk line shows the current 20 in bold
        // and the higher-star 40 and 80 greyed.
        Play.Wait(0.3f);
        Assert.True(Play.Active("game/huaiMessage"));
        Assert.Equal(Tools.tools.getLocalString("huaiName2"), Play.Text("game/huaiMessage/name"));
        Assert.Equal(Tools.tools.getLocalString("face102"), Play.Text("game/huaiMessage/face"));
        Assert.Equal("<b>20</b>/<color=#9f9f9f>40</color>/<color=#9f9f9f>80</color>", Play.Text("game/huaiMessage/atk"));
        Play.Up("game/business/rest0/head");

        Assert.False(Play.Active("game/huaiMessage"));
        Play.NoErrors();
    }
}

public class ShopRuleTests
{
    [Fact]
    public void ChangeCoinPaysOnlyWhatThereIsGainsAndTakesDownToZero()
    {
        // A new map run with the ad declined starts at 1 coin.
        Play.NewRun();
        gameControl g = Play.Game;

        // changeCoin(0, n) pays only if coins suffice: paying 2 of 1 fails, keeps 1 and shows the
        // noMoney tip.
        Assert.False(g.changeCoin(0, 2));
        Assert.Equal(1, g.coinNum);
        Assert.Equal(Tools.tools.getLocalString("noMoney"), Play.Text("smallTips/text"));
        Assert.True(g.changeCoin(0, 1));
        Assert.Equal("0", Play.Text("game/data/coin"));
        // Mode 1 adds and mode 2 takes away down to 0: 7 - 3 is 4, then 4 - 9 gives 0.
        g.changeCoin(1, 7);
        Assert.Equal("7", Play.Text("game/data/coin"));
        g.changeCoin(2, 3);
        Assert.Equal(4, g.coinNum);
        g.changeCoin(2, 9);
        Assert.Equal("0", Play.Text("game/data/coin"));
        Play.NoErrors();
    }

    [Fact]
    public void ChangeExpLevelsUpThroughEachStepAndStopsAtSix()
    {
        Run.Shop();
        gameControl g = Play.Game;

        // From LV1(1/2), 5 exp fills LV1 (1 more) and LV2 (4), landing at LV3(0/8).
        g.changeExp(5);
        Assert.Equal("LV3(0/8)", Play.Text("game/data/level"));
        // Exp past the cap stops at level 6, where buyExp refuses without charging and shows the
        // maxLevel tip.
        g.changeExp(100);
        Assert.Equal(6, g.level);
        Assert.Equal("LV6(MAX)", Play.Text("game/data/level"));
        Play.Click("game/business/buyExp");
        Assert.Equal(6, g.level);
        Assert.Equal("10", Play.Text("game/data/coin"));
        Assert.Equal(Tools.tools.getLocalString("maxLevel"), Play.Text("smallTips/text"));

        // saved at LV6, the run is continued at LV6 with the rest of startGame done
        g.saveBattleMessage();
        // As in the restart test, reloading without Play.Start keeps the save folder, so the
        // written run is continued.
        World.Reset();
        World.Load(System.IO.Path.Combine(System.AppContext.BaseDirectory, "scene.json"));
        Play.Click("start/map");
        Assert.Equal("LV6(MAX)", Play.Text("game/data/level"));
        Assert.True(Play.Game.fightBgm.isPlaying);
        Play.NoErrors();
    }

    // Buying huai 0 (1 coin) from shop0; slots as id * 10 + stars.
    [Theory]
    [InlineData(new[] { 2, 2, 1, 1 }, new int[0], new[] { -1, -1, -1, -1, 3 }, new[] { -1, -1, -1, -1, -1, -1 })]
    [InlineData(new[] { 1, 11, 21, 31, 41 }, new[] { -1, 1 }, new[] { -1, 11, 21, 31, 41 }, new[] { -1, 2, -1, -1, -1, -1 })]
    [InlineData(new[] { 2, 2 }, new int[0], new[] { 2, 2, 1, -1, -1 }, new[] { -1, -1, -1, -1, -1, -1 })]
    public void CombineHuaiMakesTwoAndThreeStarsFromThreeAlike(int[] rest, int[] plane, int[] restAfter, int[] planeAfter)
    {
        // Each case buys huai 0 as a one-star into slots already holding the given codes, so
        // merges can chain.
        Run.Shop(("restHuai", Run.Slots(5, rest)), ("planeHuai", Run.Slots(6, plane)));

        Play.Click("game/business/shop0");
        // The wait lets merges finish. In the first case the bought 1 and two 1s make a 2, which
        // with the two 2s makes a 3 in rest slot 4. In the second, it merges with the 1s in rest
        // and on the plane. In the third nothing merges and it lands in rest slot 2.
        Play.Wait(0.6f);

        Assert.Equal(restAfter, Run.Codes(Play.Game.restHuai));
        Assert.Equal(planeAfter, Run.Codes(Play.Game.planeHuai));
        // Every case costs exactly 1 coin, 10 to 9.
        Assert.Equal("9", Play.Text("game/data/coin"));
        Play.NoErrors();
    }
}
