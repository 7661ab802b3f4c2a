using System;
using System.Linq;
using UnityEngine;
using Xunit;

// A saved run in map mode, continued from the start screen: the plane at the start of a two-point map
// whose second point is a fight of kind (0 boss, 1 elite, 2 monster) against captain; huai at 1 star on the plane.
// more saves further keys over these; the run goes to the fight and stops at its enemy message.
static class SavedRun
{
    public static void Fight(int kind, int captain, int[] huai, Action more = null)
    {
        Play.StartPastGuide(() =>
        {
            Play.SaveRun(("coinNum", 0), ("level", huai.Length), ("planeBloodNow", 200), ("planeBloodMax", 200),
                ("enemyBossHandPool", new[] { captain }), ("enemyBossPassivePool", new[] { captain }), ("allPointNum", 2),
                ("mapMessage", new[] { new[] { 0, -550, -1 }, new[] { 0, 550, kind } }), ("mapConnect", new[] { new[] { 1 } }),
                ("planeHuai", Enumerable.Range(0, 6).Select(i => new[] { i < huai.Length ? huai[i] : -1, 1 }).ToArray()),
                ("shopHuai", new[] { -1, -1, -1, -1, -1 }), ("mapPointInteractable", new[] { true, true }));
            more?.Invoke();
        });
        Play.Click("start/map");
        Play.Click("game/map/points/mapPoint1");
        Play.Wait(2);
        Play.Click("game/business/next");
        Play.Wait(2);
    }
}

public class FightTests
{
    [Fact]
    public void FightFromTheShopIsWonAndReturnsToTheMapWithItsReward()
    {
        // huai 0 and 10 share face 100: skill 0 hides the plane
        SavedRun.Fight(2, 12, new[] { 0, 10, 1, 2, 16 });

        Assert.True(Play.Active("game/enemyMessage"));
        Assert.Equal("生命：1200", Play.Text("game/enemyMessage/blood"));
        Assert.Equal(0, Time.timeScale);
        Play.Click("game/enemyMessage/close");
        Play.Drag("game/fight/plane", 360, 400);
        Assert.Equal(new Vector3(360, 400, 0), Play.Find("game/fight/plane").transform.position);
        Play.Click("game/fight/skill0");
        Assert.True(Play.Game.selfHideState);
        Play.Wait(1);
        Transform[] shots = Play.Find("game/fight/selfBullets").transform.Cast<Transform>().Where(b => b.gameObject.activeSelf).ToArray();
        Assert.Contains(shots, b => Math.Abs(b.position.x - 270) < 1);
        Assert.Contains(shots, b => Math.Abs(b.position.x - 360) < 1);
        Play.Wait(8);
        Assert.Contains(true, Play.Game.randomCommonEnemyActive);
        Play.Wait(30);
        Assert.True(Play.Active("game/map"));
        Assert.False(Play.Active("game/fight"));
        Assert.Equal("2", Play.Text("game/reward/back/father/rewardCoin/num"));
        Play.Click("game/reward");
        Assert.Equal(2, Play.Saved<int>("coinNum"));
        Play.NoErrors();
    }

    // Bullets hit while the enemy message holds time still: nothing moves, triggers still run.
    internal static bullet Shoot(bool self, int attack, Vector3 at, bool cross = false, float hpMax = 0)
    {
        gameControl gc = Play.Game;
        bullet b = gc.tools.getABullet(self ? "bullet1" : "bullet3", self, attack, 0, 0, cross, hpMax, false, self ? gc.gameObject : gc.bossPlane.gameObject, 0);
        b.transform.position = at;
        Play.Wait(0.04f);
        return b;
    }

    [Fact]
    public void BulletsHitEnemiesBlocksAndThePlane()
    {
        SavedRun.Fight(2, 12, new[] { 0 }, () => ES3.Save("haveAdsReborn", true, new ES3Settings()));
        gameControl gc = Play.Game;
        enemyControl boss = gc.bossPlane;
        Vector3 plane = gc.fightPlane.transform.position;

        Assert.False(Shoot(true, 100, boss.transform.position).activeState);
        Assert.Equal(1100, boss.bloodNow);
        Assert.True(Shoot(true, 100, boss.transform.position, true, 0.1f).activeState);
        Assert.Equal(880, boss.bloodNow);
        longBullet lb = gc.tools.setAObject(gc.tools.loadPrefab("bullet/longBullet"), gc.bossGroup, Vector2.zero).GetComponent<longBullet>();
        lb.initLongBullet(true, gc, 80, 1, gc.gameObject);
        lb.transform.position = boss.transform.position;
        Play.Wait(0.04f);
        Assert.Equal(800, boss.bloodNow);
        gc.shotAHe(100, 1);
        Play.Wait(0.04f);
        Assert.Equal(700, boss.bloodNow);

        Shoot(false, 30, plane);
        Assert.Equal(170, gc.planeBloodNow);
        Assert.Equal("170/200", Play.Text("game/data/blood/num"));
        bullet carrier = Shoot(true, 0, new Vector3(100, 640, 0));
        block bk = carrier.transform.Find("block").GetComponent<block>();
        bk.initBlock(true, 15, gc);
        Shoot(false, 10, bk.transform.position);
        Assert.Equal(5, bk.blood);
        Shoot(false, 10, bk.transform.position);
        Assert.False(bk.gameObject.activeSelf);
        Assert.Equal(170, gc.planeBloodNow);
        // the pooled bullet keeps its block for the next shot with a block ratio, as planeControl.shoot finds it
        carrier.transform.Find("block").GetComponent<block>().initBlock(true, 15, gc);
        Assert.True(bk.gameObject.activeSelf);

        Shoot(false, 500, plane);
        Assert.Equal(0, gc.planeBloodNow);
        Assert.False(gc.fightState);
        Assert.Equal(-1, Play.Saved<int>("haveSaveData"));
        // a body of a group still flying rams the plane after the loss: nothing happens
        gc.activeEnemyGroup();
        enemyControl body = gc.randomCommonEnemyGroup[gc.randomCommonEnemyActive.IndexOf(true)][0];
        body.transform.position = plane;
        Play.Wait(0.04f);
        Assert.Equal(body.bloodMax, body.bloodNow);
        Play.NoErrors();
    }

    [Fact]
    public void AHomingBulletFliesAtTheBoss()
    {
        SavedRun.Fight(2, 12, new[] { 0 });
        Play.Click("game/enemyMessage/close");
        gameControl gc = Play.Game;
        Transform boss = gc.bossPlane.transform;
        bullet homing = gc.tools.getABullet("bullet1", true, 10, 600, 0, false, 0, true, gc.gameObject, 0);
        homing.transform.position = boss.position - new Vector3(0, 300, 0);
        Play.Wait(0.1f);
        Assert.InRange(Vector3.Distance(homing.transform.position, boss.position), 0, 260);
        Play.NoErrors();
    }

    [Fact]
    public void APiuHandsOnHuaiThirtyTwosShareOfTheBossesMaxBlood()
    {
        // huai 32 (effect 2) at one star: each piu bullet also takes 5% of the boss's max blood
        SavedRun.Fight(2, 12, new[] { 32 });
        Play.Click("game/enemyMessage/close");
        gameControl gc = Play.Game;
        gc.changeMana(1, 999);
        Play.Click("game/fight/piu");
        Play.Wait(0.04f);
        bullet piu = Play.Find("game/fight/selfBullets").transform.Cast<Transform>().First(b => b.name == "piuBullet" && b.gameObject.activeSelf).GetComponent<bullet>();
        enemyControl boss = gc.enemyBossNow[0];
        int before = boss.bloodNow;
        piu.transform.position = boss.transform.position;
        Play.Wait(0.04f);
        Assert.Equal(piu.attack + boss.bloodMax * 5 / 100, before - boss.bloodNow);
        Play.NoErrors();
    }

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    public void PiuSpendsAThirdOfTheManaBarForEachCost(int cost)
    {
        // huai 35 (effect 16) alone adds the attack of the cannons beside it, which are empty;
        // huai 15 (effect 113) attached to the cannon beside it adds one to the cost
        SavedRun.Fight(2, 12, cost == 1 ? new[] { 35 } : new[] { 15, 0, 0 }, () => ES3.Save("planeSide", new[] { new[] { 1, 0 }, null, null, null, null, null }, new ES3Settings()));
        Play.Click("game/enemyMessage/close");
        gameControl gc = Play.Game;
        Transform bullets = Play.Find("game/fight/selfBullets").transform;

        Play.Click("game/fight/piu");
        Play.Wait(0.04f);
        Assert.DoesNotContain(bullets.Cast<Transform>(), b => b.name == "piuBullet");
        manaBall ball = gc.tools.getAManaBall(400 * cost);
        ball.transform.position = gc.fightPlane.transform.position;
        Play.Wait(0.04f);
        Assert.Equal(400 * cost, gc.manaNow);
        Assert.False(ball.gameObject.activeSelf);
        Play.Click("game/fight/piu");
        Play.Wait(0.04f);
        Assert.Equal(67 * cost, gc.manaNow);
        Assert.Equal(67 * cost / 999f, Play.Find("game/fight/piu").GetComponent<UnityEngine.UI.Image>().fillAmount, 4);
        Assert.Contains(bullets.Cast<Transform>(), b => b.name == "piuBullet" && b.gameObject.activeSelf);
        Assert.False(gc.changeMana(0, 999));
        gc.changeMana(1, 5000);
        Assert.Equal(999, gc.manaNow);
        gc.changeMana(2, 5000);
        Assert.Equal(0, gc.manaNow);
        Play.NoErrors();
    }
}
