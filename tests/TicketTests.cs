/*
 * Drives the game through the Run and Play helpers to check the reward, wing effect, ticket and
 * bag screens from end to end. Most tests start a run in the shop with chosen saved values through
 * Run.Shop. They then click or tap UI objects by their hierarchy path and assert on shown text,
 * active objects, gameControl fields and saved keys. Rewards are handed out one per click on
 * "game/reward", so the number and order of clicks decide which reward is being checked. Every
 * test here ends with Play.NoErrors.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using Xunit;

public class RewardTests
{
    [Fact]
    public void RewardsGiveCoinsThenWingEffectsThenTicketsAndSaveTheRun()
    {
        Run.Shop();
        gameControl g = Play.Game;
        g.enemyTypeNow = 0; // a boss's rewards: the run goes on in the next universe

        // Three rewards in order; the asserts below show the first adding 5 coins, the second two
        // wing-effect stacks and the third a ticket whose name is ticketName3.
        g.showReward(new List<int[]> { new[] { 0, 5 }, new[] { 1, 2 }, new[] { 2, 3, 3 } });
        Assert.Equal("5", Play.Text("game/reward/back/father/rewardCoin/num"));
        Play.Click("game/reward");
        // Coins go from 10 to 15, so the shop run starts with 10 coins, the same start the choice
        // test checks at the end.
        Assert.Equal("15", Play.Text("game/data/coin"));
        // After one click the coin entry is gone and two reward entries remain.
        Assert.Equal(2, Play.Find("game/reward/back/father").transform.childCount);
        Play.Click("game/reward");
        Assert.Equal(2, g.wingEffect.Sum(e => e[1]));
        Assert.Equal(Tools.tools.getLocalString("ticketName3"), Play.Text("game/reward/back/father/rewardWingEffect/name"));
        Play.Click("game/reward");
        // The wait gives the reward screen time to close and the run time to save before the saved
        // keys are read.
        Play.Wait(1.5f);

        Assert.False(Play.Active("game/reward"));
        // With enemyTypeNow 0 the title moves on to universe 2, matching the saved universeNum.
        Assert.Equal(Tools.tools.getLocalString("title", new[] { "{0}" }, new[] { "2" }), Play.Text("game/data/title"));
        Assert.Equal(2, Play.Saved<int>("universeNum"));
        Assert.Equal("2", Play.Text("game/business/ticketBag"));
        // The ticket from the third reward is the only saved ticket entry, [3, 2].
        Assert.Equal(new[] { 3, 2 }, Play.Saved<int[][]>("ticket").Single());
        Assert.Equal(15, Play.Saved<int>("coinNum"));
        Assert.Equal(2, Play.Saved<int[][]>("wingEffect").Sum(e => e[1]));
        Play.NoErrors();
    }

    [Fact]
    public void WingEffectsAddUpOnTheWingsAndShowInTheirList()
    {
        // The run starts with one stack of wing effect 0, which sets the wing0 attack shown just
        // below.
        Run.Shop(("wingEffect", new[] { new[] { 0, 1 } }));
        gameControl g = Play.Game;
        Assert.Equal("60", Play.Text("game/business/wing0/atk"));

        // Adding effect 0 again stacks it, and effect 3 is new, so the wing effect list should
        // hold two entries.
        g.getWingEffect(0, false);
        g.getWingEffect(3, false);
        Assert.Equal("80", Play.Text("game/business/wing1/atk"));
        Assert.Equal(1f, g.wingAttackRatio);
        Assert.Equal(1, g.wingContineNum);

        Play.Click("game/business/wing0");
        Assert.True(Play.Active("game/wingEffect"));
        Assert.Equal(2, Play.Find("game/wingEffect/scroll/view/content").transform.childCount);
        // Effect 0's description takes its value through the "{0}" key, here 100.
        Assert.Equal(Tools.tools.getLocalString("wingEffectDes0", new[] { "{0}" }, new[] { "100" }), Play.Text("game/wingEffect/scroll/view/content/rewardWingEffect/des"));
        // costNum shows the stack count of effect 0, which is 2 after the second getWingEffect
        // call.
        Assert.Equal("2", Play.Text("game/wingEffect/scroll/view/content/rewardWingEffect/cost/costNum"));
        Play.Click("game/wingEffect/close");
        Assert.False(Play.Active("game/wingEffect"));
        Play.NoErrors();
    }
}

public class TicketTests
{
    /// <summary>
    /// Path of the list that holds one entry per ticket kind.
    /// </summary>
    const string List = "game/ticket/scroll/view/content";

    [Fact]
    public void ThePaintingTicketPaintsAWingAndItsColourCounts()
    {
        // One ticket of kind 0 and a plane with one slot code, 1, which under the id * 10 + stars
        // scheme used in YokeTests is huai 0.
        Run.Shop(("ticket", new[] { new[] { 0, 1 } }), ("planeHuai", Run.Slots(6, 1)));

        Play.Click("game/business/ticketBag");
        Assert.Equal(Tools.tools.getLocalString("ticketName0"), Play.Text(List + "/rewardWingEffect/name"));
        Assert.Equal("1", Play.Text(List + "/rewardWingEffect/cost/costNum"));
        // Using the painting ticket closes the ticket list and puts the shop into painting mode,
        // so the next click on a wing opens the colour panel.
        Run.Tap(List, 0, "use");
        Assert.False(Play.Active("game/ticket"));
        Assert.Equal(Tools.tools.getLocalString("paintingTitle1"), Play.Text("game/businessHide/title"));
        Play.Click("game/business/wing0");
        Assert.True(Play.Active("game/painting"));
        Play.Click("game/painting/color0");

        Assert.False(Play.Active("game/painting"));
        Assert.False(Play.Active("game/businessHide"));
        // Only wing0 is painted; -1 marks wing1 as unpainted.
        Assert.Equal(new[] { 0, -1 }, Play.Game.wingPainting);
        Assert.Equal(Tools.tools.getColor(0), Play.Find("game/business/wing0").GetComponent<Image>().color);
        // The painted wing counts toward colour yoke 0 along with huai 0, giving a count of 2.
        Assert.Equal(new[] { 0, 2 }, Play.Game.colorYoke.Single());
        Assert.Empty(Play.Game.ticket);
        Assert.Equal("0", Play.Text("game/business/ticketBag"));
        Play.NoErrors();
    }

    [Fact]
    public void ChoiceRenewsTheShopTakeGivesAShopHuaiAndRareAFreeOne()
    {
        // Three tickets, each with count 1.
        Run.Shop(("ticket", new[] { new[] { 1, 1 }, new[] { 6, 1 }, new[] { 7, 1 } }), ("shopHuai", new[] { 4, 5, 8, 11, 15 }));
        gameControl g = Play.Game;

        Play.Click("game/business/ticketBag");
        // Index 0 is tapped each time because a used ticket with count 1 leaves the list and the
        // next ticket moves up.
        Run.Tap(List, 0, "use");
        // After the first ticket every shop huai has quality 0.
        Assert.All(g.shopHuai, id => Assert.Equal(0, Tools.tools.huaiConfig[id].quality));
        int[] shop = g.shopHuai.ToArray();
        Run.Tap(List, 0, "use");
        // The taken shop slot is set to -1, and its huai becomes the first rest huai.
        int taken = System.Array.IndexOf(g.shopHuai, -1);
        Assert.Equal(shop[taken], g.restHuai[0][0]);
        Assert.False(Play.Active("game/business/shop" + taken));
        Run.Tap(List, 0, "use");

        // The third ticket puts a quality 0 huai into rest slot 1, and the coin count stays at 10,
        // so it costs nothing.
        Assert.Equal(0, Tools.tools.huaiConfig[g.restHuai[1][0]].quality);
        Assert.True(Play.Active("game/business/rest1/head/face"));
        Assert.Equal("10", Play.Text("game/data/coin"));
        Assert.Empty(g.ticket);
        Play.NoErrors();
    }

    [Fact]
    public void GrowthGivesThreeExpAndRepairATenthOfTheBlood()
    {
        // Blood starts at 50 so the repair can be read off the bar.
        Run.Shop(("ticket", new[] { new[] { 2, 1 }, new[] { 3, 1 } }), ("planeBloodNow", 50));

        Play.Click("game/business/ticketBag");
        Play.Click(List + "/rewardWingEffect#2/use");
        // Repair adds a tenth of the maximum: 50 + 100 / 10 = 60.
        Assert.Equal("60/100", Play.Text("game/data/blood/num"));
        // The remaining entry is the growth ticket, and the level text checks its exp.
        Play.Click(List + "/rewardWingEffect/use");

        Assert.Equal("LV2(2/4)", Play.Text("game/data/level"));
        Assert.Equal(0, Play.Find(List).transform.childCount);
        Play.NoErrors();
    }

    [Fact]
    public void CopyDoublesAHuaiAndSaleSellsOneAtItsFullPrice()
    {
        // Five rest slots, each holding code 42.
        Run.Shop(("ticket", new[] { new[] { 5, 1 }, new[] { 4, 1 } }), ("restHuai", Run.Slots(5, 42)));

        Play.Click("game/business/ticketBag");
        // The first ticket in the list is the copy ticket, and it turns on copyState until a huai
        // is picked.
        Run.Tap(List, 0, "use");
        Assert.True(Play.Game.copyState);
        // Pressing and releasing a rest head while copyState is on copies that huai. The copy
        // lands in slot 1 as code 41, and copyState turns off.
        Play.Down("game/business/rest0/head");
        Play.Up("game/business/rest0/head");
        Assert.Equal(new[] { 42, 41, -1, -1, -1 }, Run.Codes(Play.Game.restHuai));
        Assert.False(Play.Game.copyState);

        Play.Click("game/business/ticketBag");
        Run.Tap(List, 0, "use");
        Play.Down("game/business/rest0/head");
        Play.Up("game/business/rest0/head");
        // The sale asks for confirmation first, and answering yes empties slot 0.
        Run.Answer("yes");

        Assert.Equal(new[] { -1, 41, -1, -1, -1 }, Run.Codes(Play.Game.restHuai));
        // 10 starting coins + 6 for the sold huai = 16.
        Assert.Equal("16", Play.Text("game/data/coin"));
        Assert.False(Play.Active("game/businessHide"));
        Assert.Empty(Play.Game.ticket);
        Play.NoErrors();
    }

    [Fact]
    public void InviteIsRefusedInABossFightAndCloseTicketCloses()
    {
        // Ticket kind 8 with count 2, and a map set up so that using it is refused.
        Run.Shop(("ticket", new[] { new[] { 8, 2 } }), ("mapMessage", new[] { new[] { 0, -550, -1 }, new[] { 0, 0, 0 }, new[] { 0, 550, 0 } }));

        Play.Click("game/business/ticketBag");
        Run.Tap(List, 0, "use");
        // On refusal a thinkWhat tip is shown and the ticket keeps its full count.
        Assert.Equal(Tools.tools.getLocalString("thinkWhat"), Play.Text("smallTips/text"));
        Assert.Equal(new[] { 8, 2 }, Play.Game.ticket.Single());
        Play.Click("game/ticket/close");

        Assert.False(Play.Active("game/ticket"));
        Assert.True(Play.Active("game/business"));
        Play.NoErrors();
    }
}

public class BagTests
{
    [Fact]
    public void TheBagShowsYokesWingEffectsAndTicketsByTag()
    {
        // Two wing effects and one ticket, so each bag tab has content to show.
        Run.Shop(("wingEffect", new[] { new[] { 0, 1 }, new[] { 1, 2 } }), ("ticket", new[] { new[] { 2, 1 } }));

        // The bag opens on the yoke tab, which shows the yokes panel and hides the list scroll.
        Play.Click("game/business/bag");
        Assert.Equal(Tools.tools.getLocalString("yokeLong"), Play.Text("game/bag/title"));
        Assert.True(Play.Active("game/yokes"));
        Assert.False(Play.Active("game/bag/scroll"));
        Play.Click("game/bag/tag2");
        Assert.Equal(Tools.tools.getLocalString("wingsLong"), Play.Text("game/bag/title"));
        Assert.False(Play.Active("game/yokes"));
        Assert.True(Play.Active("game/bag/scroll/view/content/wing"));
        Assert.Equal(2, Play.Find("game/bag/scroll/view/content/wing").transform.childCount);
        Play.Click("game/bag/tag3");
        Assert.False(Play.Active("game/bag/scroll/view/content/wing"));
        Assert.Equal(Tools.tools.getLocalString("ticketName2"), Play.Text("game/bag/scroll/view/content/ticket/rewardWingEffect/name"));
        Play.Click("game/bag/close");

        Assert.False(Play.Active("game/bag"));
        // After the bag closes, the yokes panel is back at scale 1.
        Assert.Equal(1f, Play.Find("game/yokes").transform.localScale.x);
        Play.NoErrors();
    }
}
