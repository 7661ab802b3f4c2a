/*
 * Checks how yokes are counted from plane slots and painted wings, which hand and passive skills
 * they grant, how a skill button cools down in a fight and the level text that getYokeDes builds.
 * Shop setups use Run.Shop with slot codes of id * 10 + stars, and the fight test starts from
 * SavedRun.Fight.
 */
using System.Linq;
using Xunit;

public class YokeTests
{
    // Slots as id * 10 + stars: huai 0 twice (colour 0, face 100), 10 (colour 10, face 100), 13 (colour 0, face 103).
    [Fact]
    public void YokesCountFacesColoursAndPaintedWingsAndGiveSkills()
    {
        // The asserted counts show that a repeated huai counts once. Face 100 is 2 from huai 0 and
        // 10, and colour 0 is 3 from huai 0, huai 13 and the painted wing0.
        Run.Shop(("planeHuai", Run.Slots(6, 1, 1, 101, 131)), ("wingPainting", new[] { 0, -1 }), ("level", 4));
        gameControl g = Play.Game;

        Assert.Equal(new[] { 100, 2, 103, 1 }, g.faceYoke.SelectMany(y => y));
        Assert.Equal(new[] { 0, 3, 10, 1 }, g.colorYoke.SelectMany(y => y));
        Assert.True(Play.Active("game/yokes/face1"));
        Assert.False(Play.Active("game/yokes/face2"));
        Assert.True(Play.Active("game/yokes/color1/yoke3x"));
        // Each skill is a [yoke, level] pair: face yoke 100 becomes a hand skill and colour yoke 0
        // a passive one, both at level 1.
        Assert.Equal(new[] { 100, 1 }, g.yokeHandSkill.Single());
        Assert.Equal(new[] { 0, 1 }, g.yokePassiveSkill.Single());

        Play.Down("game/yokes/face0");
        Assert.True(Play.Active("game/yokeMessage"));
        Assert.Equal(Tools.tools.getLocalString("face100"), Play.Text("game/yokeMessage/name"));
        Assert.Equal(Tools.tools.getLocalString("haveYokeNum", new[] { "{0}" }, new[] { "2" }), Play.Text("game/yokeMessage/have"));
        // The count line bolds the current threshold, 2, and greys the 4 and 6 still to reach.
        Assert.Equal("<b>2</b>/<color=#9f9f9f>4</color>/<color=#9f9f9f>6</color>", Play.Text("game/yokeMessage/num"));
        Play.Up("game/yokes/face0");
        Assert.False(Play.Active("game/yokeMessage"));

        Play.Click("game/business/next");
        Play.Wait(1.6f);
        // Only one hand skill exists here, so skill1 stays hidden, and skill0's cooldown is 10,
        // yoke 100's first level.
        Assert.True(Play.Active("game/fight/skill0"));
        Assert.False(Play.Active("game/fight/skill1"));
        Assert.Equal(10f, g.skillCd[0]);
        Play.NoErrors();
    }

    // huai 0 and 10 make face yoke 100 (skill0), 5 and 18 colour yoke 5: a second button for a hand skill, on its own cooldown.
    [Fact]
    public void ColourYokeFiveAddsASkillButtonThatComesOffItsCooldown()
    {
        SavedRun.Fight(2, 12, new[] { 0, 10, 5, 18 });
        gameControl g = Play.Game;
        Play.Click("game/enemyMessage/close");

        // Using skill1 sets its timer to 10; after 10.1 seconds the timer and its bar are both at
        // 0.
        Play.Click("game/fight/skill1");
        Assert.Equal(10f, g.skillSch[1]);
        Play.Wait(10.1f);
        Assert.Equal(0f, g.skillSch[1]);
        Assert.Equal(0f, Play.Find("game/fight/skill1/cdBar").GetComponent<UnityEngine.UI.Image>().fillAmount);
        Play.NoErrors();
    }

    // Plane slots as id * 10 + stars and the two wings' paint; the hand (face) and passive (colour) skills as [yoke, level] pairs.
    [Theory]
    [InlineData(new[] { 1 }, -1, -1, new int[0], new int[0])]
    [InlineData(new[] { 1, 1 }, -1, -1, new int[0], new int[0])]
    [InlineData(new[] { 1, 101 }, -1, -1, new[] { 100, 1 }, new int[0])]
    [InlineData(new[] { 1, 131 }, -1, -1, new int[0], new[] { 0, 1 })]
    [InlineData(new[] { 1, 131 }, 0, 0, new int[0], new[] { 0, 1 })]
    public void CheckYokeGivesEachYokeItsLevel(int[] plane, int wing0, int wing1, int[] hand, int[] passive)
    {
        Run.Shop(("planeHuai", Run.Slots(6, plane)), ("wingPainting", new[] { wing0, wing1 }));

        Assert.Equal(hand, Play.Game.yokeHandSkill.SelectMany(y => y));
        Assert.Equal(passive, Play.Game.yokePassiveSkill.SelectMany(y => y));
        Play.NoErrors();
    }

    // Yoke 0: yokeNum [2,4], effect 10/20, cd 0/0; 10: [3,6], 1/2; 12: [2,2], 1; 100: [2,6], 3/4/5, cd 10/9/8.
    [Theory]
    [InlineData(0, 1, false, "<b>2</b>/<color=#9f9f9f>4</color>", "<b>10</b>/<color=#9f9f9f>20</color>", "<b>0</b>/<color=#9f9f9f>0</color>")]
    [InlineData(10, 2, false, "<color=#9f9f9f>3</color>/<b>6</b>", "<color=#9f9f9f>1</color>/<b>2</b>", "<color=#9f9f9f>0</color>/<b>0</b>")]
    [InlineData(12, 1, false, "<b>2</b>", "<b>1</b>", "<b>0</b>")]
    [InlineData(100, 0, true, "2/4/6", "3/4/5", "10/9/8")]
    [InlineData(100, 3, false, "<color=#9f9f9f>2</color>/<color=#9f9f9f>4</color>/<b>6</b>", "<color=#9f9f9f>3</color>/<color=#9f9f9f>4</color>/<b>5</b>", "<color=#9f9f9f>10</color>/<color=#9f9f9f>9</color>/<b>8</b>")]
    public void GetYokeDesListsEachLevelWithTheCurrentOneBold(int id, int level, bool allLight, string num, string effect, string cd)
    {
        Play.StartPastGuide();

        Assert.Equal(new[] { num, effect, cd }, Tools.tools.getYokeDes(id, level, allLight));
        Play.NoErrors();
    }
}
