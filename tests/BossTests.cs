using System.Linq;
using UnityEngine;
using Xunit;

public class BossTests
{
    // An elite led by captain alone, in endless mode (half the plane's damage) with blood to spare.
    static enemyControl Elite(int captain)
    {
        SavedRun.Fight(1, captain, new[] { 0 }, () =>
        {
            ES3.Save("haveSaveData", 1, new ES3Settings());
            ES3.Save("planeBloodNow", 5000, new ES3Settings());
            ES3.Save("planeBloodMax", 5000, new ES3Settings());
        });
        return Play.Game.bossPlane;
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    [InlineData(4)]
    [InlineData(5)]
    [InlineData(6)]
    [InlineData(7)]
    [InlineData(8)]
    [InlineData(9)]
    [InlineData(10)]
    [InlineData(11)]
    [InlineData(12)]
    public void CaptainUsesItsSkillOnItsCooldown(int captain)
    {
        enemyControl boss = Elite(captain);
        gameControl gc = Play.Game;
        enemyMeta meta = gc.tools.enemyConfig[captain];
        Play.Click("game/enemyMessage/close");
        Play.Wait(meta.skillCD - 0.2f);
        int blood = boss.bloodNow;
        Assert.Single(gc.enemyBossNow);
        Assert.Equal(0, gc.extraGroup.childCount);
        int frames = 0;
        while (boss.selfDialogText.text != gc.tools.getLocalString(meta.skillDialog) && frames < 9)
        {
            Play.Wait(0.03f);
            frames++;
        }
        Assert.InRange(frames, 1, 8);
        Assert.True(captain switch
        {
            0 => gc.enemyTimePauseState,
            1 => boss.transform.Find("shinlatensei") != null,
            2 => gc.extraGroup.childCount == 1,
            3 => gc.cantControlState,
            4 => gc.enemyBulletFather.Find("darkSlash") != null,
            5 => boss.transform.Find("longBullet") != null,
            6 => boss.bloodNow > blood,
            7 => gc.extraGroup.childCount == 7,
            // the clone takes the other half of the blood and the boss's speeds, not speeds raised again
            8 => gc.enemyBossNow.Count == 2 && boss.transform.localScale.x == 0.5f && gc.enemyBossNow[1].bloodNow == boss.bloodNow && gc.enemyBossNow[1].atkSpeedRatio == boss.atkSpeedRatio,
            9 => gc.fightNode.transform.Find("allEffect").GetComponent<allDamage>().eventType == 2,
            10 => boss.hideState && boss.GetComponent<UnityEngine.UI.CanvasGroup>().alpha == 0,
            11 => gc.sleepState,
            _ => boss.attackChangeRatio == 0.2f,
        });
        Play.NoErrors();
    }

    // Passives 114, 106, 104, 108, 102, 110, 103, 101, 100; damage dealt while the enemy message holds time still.
    [Theory]
    [InlineData(13)]
    [InlineData(27)]
    [InlineData(19)]
    [InlineData(17)]
    [InlineData(21)]
    [InlineData(15)]
    [InlineData(23)]
    [InlineData(16)]
    [InlineData(14)]
    public void PassivesChangeHowDamageIsTaken(int captain)
    {
        enemyControl boss = Elite(captain);
        gameControl gc = Play.Game;
        Transform group = gc.bossGroup;
        int max = boss.bloodMax;
        enemyControl small = gc.randomCommonEnemyGroup[0][0];
        small.initEnemy(null, gc, false, true);
        switch (gc.tools.enemyConfig[captain].effect[0])
        {
            case 114:
                boss.changeBlood(0, max / 2);
                boss.changeBlood(0, 100);
                Assert.Equal(max / 2 - 70, boss.bloodNow);
                Assert.Equal(1.5f, boss.transform.localScale.x);
                break;
            case 106:
                boss.changeBlood(0, max / 2);
                enemyControl body = group.Find("wudilong").GetComponent<enemyControl>();
                Assert.False(boss.gameObject.activeSelf);
                Assert.Equal(max / 2, body.bloodNow);
                Assert.True(body.wudiState);
                // with no boss of enemyBossNow fighting, a homing bullet (huai effect 103) flies straight
                Assert.False(gc.tools.getABullet("bullet1", true, 10, 0, 0, false, 0, true, gc.gameObject, 0).canTrack);
                break;
            case 104:
                boss.changeBlood(0, max);
                enemyControl egg = group.Find("egg").GetComponent<enemyControl>();
                Assert.False(boss.gameObject.activeSelf);
                Assert.Equal(max * 3 / 10, egg.bloodMax);
                Assert.True(gc.fightState);
                egg.changeBlood(0, egg.bloodNow);
                Assert.False(gc.fightState);
                break;
            case 108:
                Assert.Equal(3, gc.enemyBossNow.Count);
                Assert.All(gc.enemyBossNow, e => Assert.Equal(600, e.bloodNow));
                Assert.All(gc.enemyBossNow, e => Assert.Equal(boss.atkSpeedRatio, e.atkSpeedRatio));
                gc.enemyBossNow[1].changeBlood(0, 600);
                Assert.True(gc.fightState);
                break;
            case 102:
                boss.changeBlood(0, 500);
                small.changeBlood(0, small.bloodNow);
                Assert.Equal(max - 500 + max / 20, boss.bloodNow);
                Assert.Equal(0.05f, boss.attackChangeRatio);
                Assert.Contains(gc.tools.manaBallPool, m => m.activeSelf);
                break;
            case 110:
                small.changeBlood(0, small.bloodNow);
                Assert.Equal(small.bloodMax / 2, small.bloodNow);
                small.changeBlood(0, small.bloodNow);
                Assert.False(small.fightState);
                break;
            case 103:
                boss.changeBlood(0, 500);
                FightTests.Shoot(false, 10, gc.fightPlane.transform.position);
                Assert.Equal(5000 - 10 - 250, gc.planeBloodNow);
                Assert.Equal(max - 500 + 250, boss.bloodNow);
                // a drain that takes the last blood ends the fight once: one reborn ad is offered
                gc.changeBlood(1, 100 - gc.planeBloodNow);
                FightTests.Shoot(false, 10, gc.fightPlane.transform.position);
                Assert.Equal(0, gc.planeBloodNow);
                Assert.Single(gc.tools.transform.Cast<Transform>(), t => t.Find("name")?.GetComponent<TMPro.TextMeshProUGUI>().text == gc.tools.getLocalString("deadAds"));
                break;
            case 101:
                boss.changeBlood(0, 500);
                manaBall ball = gc.tools.getAManaBall(90);
                Play.Wait(0.04f);
                ball.transform.position = boss.transform.position;
                Play.Wait(0.04f);
                Assert.Equal(max - 500 + max / 10, boss.bloodNow);
                Assert.Equal(0, gc.manaNow);
                break;
            case 100:
                // its bullet makes the plane dizzy, a dizzy piu bullet the boss; both wear off after their recycled bullets
                bullet shot = gc.tools.getABullet("bullet3", false, 10, 0, 0, false, 0, false, boss.gameObject, boss.bulletDizzy);
                shot.transform.position = gc.fightPlane.transform.position;
                gc.tools.getABullet("bullet1", true, 10, 0, 0, false, 0, false, gc.gameObject, 1).transform.position = boss.transform.position;
                Play.Wait(0.04f);
                Assert.True(gc.dizzyState && boss.dizzyState);
                Play.Click("game/enemyMessage/close");
                Play.Wait(0.5f);
                Assert.True(gc.dizzyState);
                int frames = 0;
                while ((gc.dizzyState || boss.dizzyState) && frames < 60)
                {
                    Play.Wait(0.03f);
                    frames++;
                }
                Assert.False(gc.dizzyState);
                Assert.False(boss.dizzyState);
                break;
        }
        Play.NoErrors();
    }

    // Passive 105: one of the plane's skills (huai 0 and 10 share face 100, skill 0) is sealed for the fight.
    [Fact]
    public void CaptainSealsASkillButton()
    {
        SavedRun.Fight(1, 18, new[] { 0, 10 });
        Play.Click("game/enemyMessage/close");

        Assert.True(Play.Active("game/fight/skill0"));
        Assert.False(World.Click(Play.Find("game/fight/skill0")), "click taken on a sealed skill");
        Assert.False(Play.Game.selfHideState);
        Play.NoErrors();
    }

    [Fact]
    public void LastBossOfTheThirdUniverseRaisesMissionsOfTheYokesOnThePlane()
    {
        // huai 0 and 13 make colour yoke 0 (mission 0's colour); their faces 100 and 103 make no face yoke
        SavedRun.Fight(0, 20, new[] { 0, 13, 2, 6, 7 }, () =>
        {
            ES3.Save("universeNum", 3, new ES3Settings());
            ES3.Save("planeBloodNow", 5000, new ES3Settings());
            ES3.Save("planeBloodMax", 5000, new ES3Settings());
        });
        Play.Click("game/enemyMessage/close");
        Play.Wait(40);

        Assert.False(Play.Game.fightState);
        Assert.Equal(new[] { 1, 0 }, Play.Home.mission.Select(m => m[2]));
        Assert.Equal(new[] { 1, 0 }, Play.Saved<int[][]>("mission").Select(m => m[2]));
        Play.NoErrors();
    }
}
