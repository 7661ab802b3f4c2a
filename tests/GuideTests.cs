/*
 * Drives the scene through the first-play guide, the start-of-run ad choice, localized labels and
 * tips, and the book of unlocked huai, checking on-screen text, time scale and saved values after
 * each click or wait. Each test starts a fresh world through Play. It starts either with no saved
 * guideStep, past the guide (guideStep 4), or at an intermediate saved guideStep. ToFirstShop is
 * the shared route from the start screen to the first shop. Every test ends with Play.NoErrors, so
 * a script exception anywhere in the sequence fails it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Xunit;

public class GuideTests
{
    // From a past-guide start screen to the first shop of a map run; ad taken or declined.
    static void ToFirstShop(bool ad)
    {
        // StartPastGuide saves guideStep 4, so no guide overlay takes the clicks that follow.
        Play.StartPastGuide();
        Play.Click("start/map");
        Play.Click(ad ? "game/startAds/yes" : "game/startAds/no");
        Play.Click("game/map/points/mapPoint1");
        // Three seconds covers the flight to point 1 and the opening of its shop; the callers
        // assume the shop is up afterwards.
        Play.Wait(3);
    }

    [Fact]
    public void AdsGiveTwoCoinsAtTheStartAndARebirthAtZeroBlood()
    {
        // Taking the ad should add two coins: the declined path shows 1 coin in the new-run test,
        // so here the shop shows 3.
        ToFirstShop(true);
        Assert.False(Play.Active("game/startAds"));
        Assert.Equal("3", Play.Text("game/data/coin"));

        // Leaving the shop with empty plane slots raises a confirmation; ask/yes accepts it, and
        // the wait lets the fight begin.
        Play.Click("game/business/next");
        Play.Click("ask/yes");
        Play.Wait(2);
        Play.Click("game/enemyMessage/close");
        // The plane is dragged onto the boss's first child so the collision brings hull to zero,
        // which must open the rebirth offer rather than end the run.
        Vector3 boss = Play.Find("game/fight/boss").transform.GetChild(0).position;
        Play.Drag("game/fight/plane", boss.x, boss.y);
        Play.Wait(0.1f);
        Assert.Equal("看广告复活？", Play.Text("ask/name"));
        // Time stays frozen while the rebirth question is open; the later check shows it is
        // restored to 1 once answered.
        Assert.Equal(0, Time.timeScale);

        Play.Click("ask/yes");
        // Accepting restores half of max hull: map mode starts at 200 max hull, so 100.
        Assert.Equal(Play.Game.planeBloodMax / 2, Play.Game.planeBloodNow);
        Assert.True(Play.Saved<bool>("haveAdsReborn"));
        // The dialog object is destroyed, not just hidden, so World.Find gives null; Play.Find
        // would fail its own assertion instead.
        Assert.Null(World.Find("ask/yes"));
        Assert.Equal(1, Time.timeScale);
        Play.NoErrors();
    }

    [Fact]
    public void ANewPlayersFirstRunFollowsTheGuide()
    {
        // No save callback, so no guideStep is written and the guide starts at its first prompt.
        Play.Start();
        Assert.Equal("点击地图模式开始", Play.Text("guide/talk/text"));
        Assert.Equal(0, Time.timeScale);
        // guide/button is the highlighted target of the current prompt, here the map-mode button;
        // the ad prompt is not shown on this first run.
        Play.Click("guide/button");
        Assert.True(Play.Active("game/map"));
        Assert.False(Play.Active("game/startAds"));
        Assert.Equal("飞往下一个地点", Play.Text("guide/talk/text"));

        Play.Click("guide/button");
        Play.Wait(3);
        Assert.Equal("买下这个坏", Play.Text("guide/talk/text"));
        Play.Click("guide/button");
        // The guide forces the first purchase: rest slot 0 holds huai id 12, paid with the run's
        // only coin, leaving 0.
        Assert.Equal(12, Play.Find("game/business/rest0/head").GetComponent<headControl>().id);
        Assert.Equal("0", Play.Text("game/data/coin"));
        Play.Click("guide/talk/button");
        // Closing the talk saves guideStep 1 and hides the guide object until the next stage.
        Assert.Equal(1, Play.Saved<int>("guideStep"));
        Assert.False(Play.Active("guide"));

        // (260, 660) is plane slot 0, as in the arrange tests, so the bought huai goes on the
        // plane before leaving the shop.
        Play.Drag("game/business/rest0/head", 260, 660);
        Play.Click("game/business/next");
        Play.Wait(2);
        Assert.Equal("这是敌人，点击开始战斗", Play.Text("guide/talk/text"));
        Play.Click("guide/button");
        Assert.False(Play.Active("game/enemyMessage"));
        Play.Click("guide/talk/button");
        // The second stage saves guideStep 2, and the fight then runs at normal speed.
        Assert.Equal(2, Play.Saved<int>("guideStep"));
        Assert.False(Play.Active("guide"));
        Assert.Equal(1, Time.timeScale);
        Play.NoErrors();
    }

    [Fact]
    public void TheGuideEndsOnTheStartScreenAtMyHuai()
    {
        // A saved guideStep of 2 resumes the guide at the shop stage without replaying the first
        // two.
        Play.Start(() => ES3.Save("guideStep", 2, new ES3Settings()));
        Play.Click("start/map");
        Play.Click("game/map/points/mapPoint1");
        Play.Wait(3);
        Assert.Equal("刷新商店，锁定可以保留坏", Play.Text("guide/talk/text"));
        // Two talk-only prompts in a row: the talk button advances the text without any target
        // click and leaves guideStep at 3.
        Play.Click("guide/talk/button");
        Assert.Equal("购买经验：每升一级多装一个坏", Play.Text("guide/talk/text"));
        Play.Click("guide/talk/button");
        Assert.Equal(3, Play.Saved<int>("guideStep"));

        // Going back to the start screen through pause lets the last prompt point at the my-huai
        // button.
        Play.Click("game/pause");
        Play.Click("game/paused/back");
        Play.Wait(2);
        Assert.True(Play.Active("start"));
        Assert.Equal("点击我的坏", Play.Text("guide/talk/text"));
        Play.Click("guide/button");
        Assert.True(Play.Active("book"));
        Play.Click("guide/talk/button");
        Assert.Equal(4, Play.Saved<int>("guideStep"));
        // Both the save and startControl's field hold 4, the same value StartPastGuide writes to
        // skip the guide entirely.
        Assert.Equal(4, Play.Home.guideStep);
        Assert.False(Play.Active("guide"));
        Play.NoErrors();
    }

    [Fact]
    public void LabelsDialogsAndTipsShowLocalTexts()
    {
        // Declining the ad leaves 1 coin, too few for the exp purchase below.
        ToFirstShop(false);
        Assert.Equal("地图模式", Play.Text("start/map"));
        Assert.Equal("战斗", Play.Text("game/business/next"));

        // Buying exp costs 4 coins (10 to 6 in the shop tests), so with 1 coin it only shows the
        // not-enough-coins tip.
        Play.Click("game/business/buyExp");
        Assert.Equal("金币不足", Play.Text("smallTips/text"));
        // With every plane slot empty, leaving asks for confirmation; answering no destroys the
        // dialog and stays in the shop.
        Play.Click("game/business/next");
        Assert.Equal("还有空位，确定出发？", Play.Text("ask/name"));
        Assert.Equal("否", Play.Text("ask/no/text"));
        Play.Click("ask/no");
        Assert.Null(World.Find("ask/no"));
        Assert.True(Play.Active("game/business"));

        // showTips places its text under the given transform, hence game/tips. showSkillTips takes
        // a local-string key rather than the text itself.
        Tools.tools.showTips("+1", Play.Find("game").transform);
        Tools.tools.showSkillTips("maxLevel");
        Play.Wait(0.1f);
        Assert.Equal("+1", Play.Text("game/tips"));
        Assert.Equal("已满级", Play.Text("game/skillTips"));
        // About two seconds later all three tips, including the earlier smallTips, are gone.
        Play.Wait(2.1f);
        Assert.Null(World.Find("smallTips"));
        Assert.Null(World.Find("game/tips"));
        Assert.Null(World.Find("game/skillTips"));
        Play.NoErrors();
    }

    [Theory]
    [InlineData("sch", "隐身3秒，冷却10秒")]
    [InlineData("tch", "隱身3秒，冷卻10秒")]
    [InlineData("en", "Hide for 3s, cooldown 10s")]
    [InlineData("jp", "3秒透明、CT10秒")]
    [InlineData("fr", "Hide for 3s, cooldown 10s")]
    public void LocalStringsFollowTheLanguageAndFallBackToTheKey(string language, string text)
    {
        // The language is switched after load, so only getLocalString's lookup is checked, not
        // labels already on screen.
        Play.StartPastGuide();
        Tools.tools.language = language;
        // keys and values pair by index: each {0} becomes 3 and each {1} becomes 10 in the
        // looked-up text.
        string[] keys = { "{0}", "{1}" }, values = { "3", "10" };
        Assert.Equal(text, Tools.tools.getLocalString("yokeDes100", keys, values));
        // An unknown key comes back unchanged with its {0} left in place. An unlisted language
        // such as fr gives the English text.
        Assert.Equal("noSuchKey{0}", Tools.tools.getLocalString("noSuchKey{0}", keys, values));
        Play.NoErrors();
    }

    [Fact]
    public void MyHuaiShowsTheUnlockedHuaiInTheBookAlsoInPause()
    {
        // The book's unlocked count follows stepNumHigh: at 3 it lists 49 entries, and the
        // end-of-run test shows 48 at 2.
        Play.StartPastGuide(() => ES3.Save("stepNumHigh", 3, new ES3Settings()));
        Play.Click("start/myHuai");
        Assert.True(Play.Active("book"));
        List<string> names = new List<string>();
        // Each child of book/content is one entry whose first TextMeshPro child holds its name.
        foreach (Transform t in Play.Find("book/content").transform)
        {
            names.Add(t.GetComponentInChildren<TextMeshProUGUI>().text);
        }
        // 49 of the 50 configured huai are listed; the name checked as absent is the one still
        // locked.
        Assert.Equal(49, names.Count);
        Assert.Contains("火球", names);
        Assert.Contains("充电器", names);
        Assert.DoesNotContain("能量核", names);
        Play.Click("book/close");
        Assert.False(Play.Active("book"));

        Play.Click("start/map");
        Play.Click("game/startAds/no");
        // Pausing a run also opens the book, and continue closes both.
        Play.Click("game/pause");
        Assert.True(Play.Active("book"));
        Play.Click("game/paused/continue");
        Assert.False(Play.Active("book"));
        Play.NoErrors();
    }
}
