/*
 * Runs one enemy or boss in a UI-space shooter. `initEnemy` must run first: it scales health,
 * attack and speed from the shared `gameControl` settings and applies captain passives (effect
 * codes 100 and up). `Update` then fires cannon volleys, ticks health each second, runs the
 * captain skill or egg timer, and moves bosses side to side. `changeBlood` is the single path for
 * every health change and triggers body swaps, giant mode, eggs, rebirth and death. Death updates
 * `gc.enemyBossNow` and `gc.fightState`, which decide whether the fight ends.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class enemyControl : MonoBehaviour
{
    /// <summary>
    /// Captain config indices from `gc.tools.enemyConfig`; null means no captain, and only index 0
    /// drives the timed skill in `useSkill`.
    /// </summary>
    [HideInInspector]
    public int[] captainId;
    [HideInInspector]
    public gameControl gc;
    public Image bloodBar;
    [HideInInspector]
    public bool fightState;
    [HideInInspector]
    public float skillSpeed;
    /// <summary>
    /// Health pair kept in step by `changeBlood`; the bar fill is always `bloodNow / bloodMax`.
    /// </summary>
    [HideInInspector]
    public int bloodMax, bloodNow;
    public bool isBoss;
    public float atkSpeedRatio;
    public float moveSpeedBase, moveSpeedRatio;
    /// <summary>
    /// Cannon groups as a jagged array copied from `Arrays` in `initEnemy`; each volley fires every
    /// cannon of one group, and groups take turns in order.
    /// </summary>
    public GameObject[][] aiCannon;
    public CustomArrays[] Arrays;
    public GameObject skillBar;
    public Image skillBarNow;
    [HideInInspector]
    public float schRecoverRatio;
    [HideInInspector]
    public float bulletDizzy;
    [HideInInspector]
    public float suckManaHealth;
    [HideInInspector]
    public float smallDieStrongHealth;
    [HideInInspector]
    public float smallDieSummonRatio;
    [HideInInspector]
    public float bulletSuckBlood;
    [HideInInspector]
    public float eggBloodRatio;
    /// <summary>
    /// Object this one came from: the original for split clones, the dying boss for an egg or a
    /// swapped body; it is revived or cleared when this one ends.
    /// </summary>
    [HideInInspector]
    public GameObject father;
    [HideInInspector]
    public float eggTime;
    [HideInInspector]
    public bool deleteASkill;
    [HideInInspector]
    public bool changeBody;
    [HideInInspector]
    public float giantState;
    public bool haveGiant;
    [HideInInspector]
    public int summonType;
    [HideInInspector]
    public float bulletHideTime;
    [HideInInspector]
    public float bulletChangeSideRatio;
    [HideInInspector]
    public int qianrenDamage;
    [HideInInspector]
    public bool dizzyState;
    public int attackBase;
    public float attackSpeedBase;
    /// <summary>
    /// Timers counting seconds since the last volley and since the last per-second health tick.
    /// </summary>
    float schAttack, bloodSch;
    /// <summary>
    /// Index of the cannon group that fires next; wraps back to 0 after the last group.
    /// </summary>
    int shotIndex;
    float schSkill;
    float schEgg;
    /// <summary>
    /// Cleared after the one rebirth granted to a common enemy, so a later death drops no mana ball
    /// and gives no second rebirth.
    /// </summary>
    [HideInInspector]
    public bool rebornState = true;
    public bool hideState;
    public float attackChangeRatio;
    public bool wudiState;
    public float defRatio;
    /// <summary>
    /// Horizontal move direction for bosses: 1 right, -1 left, 0 still (the original after a
    /// split).
    /// </summary>
    [HideInInspector]
    public int side = 1;
    /// <summary>
    /// `otherRatio` is 1, 1.5 or 2 for zero, one or two captains and multiplies health and attack
    /// speed; `atkSpeed` holds the last computed volley interval.
    /// </summary>
    public float otherRatio = 1f, atkSpeed = -1;
    public GameObject endBoom;
    public Transform selfDialog;
    public TextMeshProUGUI selfDialogText;

    /// <summary>
    /// Resets an enemy for a fight. Growth bonuses are added onto `moveSpeedRatio` and
    /// `atkSpeedRatio` as they stand, not reset, so a second call on the same object compounds
    /// them. When `active` is false the enemy is set up but does not fight until something sets
    /// `fightState`.
    /// </summary>
    public void initEnemy(int[] ci, gameControl G, bool ib, bool active, GameObject fa = null, int st = 0)
    {
        gc = G;
        captainId = ci;
        father = fa;
        summonType = st;
        // `Random.Range` on ints excludes 100, so values 51 to 99 give right: 49 of 100 draws,
        // slightly favouring left.
        side = Random.Range(0, 100) > 50 ? 1 : -1;
        isBoss = ib;
        if (isBoss)
        {
            if (ci != null)
            {
                skillSpeed = gc.tools.enemyConfig[ci[0]].skillCD;
                // A skill cooldown of -1 in the config marks a captain with no timed skill, so the
                // bar stays hidden and `Update` skips the skill timer.
                if (skillSpeed != -1)
                {
                    skillBar.SetActive(true);
                }
            }
            else
            {
                skillSpeed = -1;
            }
            // Each growth step adds 0.2 to the speed ratio before the captain multiplier, e.g.
            // growStep 2 on a base of 0 gives 0.4, then 0.6 with one captain.
            moveSpeedRatio += gc.growStep * 0.2f;
            if (captainId != null)
            {
                if (captainId.Length == 1)
                {
                    moveSpeedRatio *= 1.5f;
                }
                else if (captainId.Length == 2)
                {
                    moveSpeedRatio *= 2f;
                }
            }
            attackBase = gc.bossAttackBase;
            attackSpeedBase = gc.bossAttackSpeedBase;
        }
        else
        {
            skillSpeed = -1;
            attackBase = gc.enemyAttackBase;
            attackSpeedBase = gc.enemyAttackSpeedBase;
        }
        schRecoverRatio = 0;
        otherRatio = 1;
        if (captainId != null)
        {
            if (captainId.Length == 1)
            {
                otherRatio = 1.5f;
            }
            else if (captainId.Length == 2)
            {
                otherRatio = 2f;
            }
        }
        // Example: a boss with one captain (otherRatio 1.5), bossBloodMaxBase 1000 and the three
        // ratios plus growStep summing to 0.5 gets 1000 × 1.5 × 1.5 = 2250, truncated to int.
        bloodNow = bloodMax = (int)(isBoss ? (gc.bossBloodMaxBase * otherRatio * (1 + gc.bossEnemyBloodRatio + gc.growStep + gc.allEnemyABRatio)) : (gc.enemyBloodMaxBase * otherRatio * (1 + gc.commonEnemyBloodRatio + gc.growStep + gc.allEnemyABRatio)));
        bloodBar.fillAmount = 1;
        atkSpeedRatio += gc.growStep * 0.2f;
        // Attack speed divides the volley interval in `getAttackSpeed`, so multiplying by 2 with
        // two captains halves the time between shots.
        atkSpeedRatio *= otherRatio;
        bulletDizzy = 0;
        suckManaHealth = 0;
        bulletSuckBlood = 0;
        eggBloodRatio = 0;
        schAttack = 0;
        bloodSch = 0;
        shotIndex = 0;
        schSkill = 0;
        eggTime = 0;
        schEgg = 0;
        giantState = 0;
        deleteASkill = false;
        rebornState = true;
        changeBody = false;
        dizzyState = false;
        haveGiant = false;
        bulletHideTime = 0;
        bulletChangeSideRatio = 0;
        qianrenDamage = 0;
        defRatio = 0;
        endBoom.SetActive(false);
        // Rebuilt on each init so `shotIndex`, just reset to 0, always points into a fresh copy of
        // the inspector groups.
        aiCannon = new GameObject[Arrays.Length][];
        for (int a = 0; a < Arrays.Length; a++)
        {
            aiCannon[a] = new GameObject[Arrays[a].Array.Length];
            for (int b = 0; b < Arrays[a].Array.Length; b++)
            {
                aiCannon[a][b] = Arrays[a].Array[b];
            }
        }
        GetComponent<CanvasGroup>().alpha = 1;
        if (active)
        {
            fightState = true;
            // Passive captain effects run only for active enemies; each captain's effect code is
            // read once here, and any code of 100 or more also shows its dialog.
            if (captainId != null)
            {
                for (int a = 0; a < captainId.Length; a++)
                {
                    float cEffect = gc.tools.enemyConfig[captainId[a]].effect[1];
                    // Taken before the switch, so case 109 uses the attack as it stands before
                    // case 108 cuts `attackBase`.
                    int thisAttack = getAttack();
                    if (gc.tools.enemyConfig[captainId[a]].effect[0] >= 100)
                    {
                        showDialog(gc.tools.enemyConfig[captainId[a]].skillDialog);
                    }
                    switch (gc.tools.enemyConfig[captainId[a]].effect[0])
                    {
                        case 100:
                            bulletDizzy = cEffect;
                            break;
                        case 101:
                            suckManaHealth = cEffect / 100;
                            break;
                        case 102:
                            smallDieStrongHealth = cEffect / 100;
                            break;
                        case 103:
                            bulletSuckBlood = cEffect / 100;
                            break;
                        case 104:
                            eggBloodRatio = cEffect / 100;
                            break;
                        case 105:
                            deleteASkill = true;
                            break;
                        case 106:
                            changeBody = true;
                            break;
                        case 107:
                            bulletHideTime = cEffect / 100;
                            break;
                        // Splits the boss into three at a third of size, each with a third of
                        // health, a third of attack and triple the volley interval. Clones are
                        // made with summonType 3, which stops them from splitting again. They move
                        // opposite ways while the original stands still (side 0).
                        case 108:
                            if (summonType == 3)
                            {
                                break;
                            }
                            // Health becomes a third of the full value, e.g. 2250 becomes 750 for
                            // both current and max; the clones below copy this new `bloodMax`.
                            changeBlood(3, bloodMax / 3);
                            attackBase /= 3;
                            attackSpeedBase *= 3;
                            transform.localScale = new Vector2(transform.localScale.x / 3, transform.localScale.y / 3);
                            for (int each = 0; each < 2; each++)
                            {
                                var thisGo = Instantiate(gameObject);
                                gc.enemyBossNow.Add(thisGo.GetComponent<enemyControl>());
                                thisGo.transform.SetParent(gc.bossGroup);
                                thisGo.transform.position = transform.position;
                                // `Instantiate` copies the already reduced object, then
                                // `initEnemy` rebuilds health and attack from base values, so they
                                // are cut to thirds again below rather than inherited.
                                thisGo.GetComponent<enemyControl>().initEnemy(captainId, gc, true, true, gameObject, 3);
                                thisGo.GetComponent<enemyControl>().changeBlood(3, bloodMax);
                                thisGo.GetComponent<enemyControl>().attackBase /= 3;
                                thisGo.GetComponent<enemyControl>().attackSpeedBase *= 3;
                                thisGo.GetComponent<enemyControl>().atkSpeedRatio = atkSpeedRatio;
                                thisGo.GetComponent<enemyControl>().moveSpeedRatio = moveSpeedRatio;
                                thisGo.GetComponent<enemyControl>().side = -1 + each * 2;
                            }
                            side = 0;
                            break;
                        case 109:
                            // A share of current attack as a fixed damage value, e.g. attack 200
                            // with effect 30 gives 60.
                            qianrenDamage = (int)(thisAttack * cEffect / 100);
                            gc.qianrenNode.SetActive(true);
                            break;
                        case 110:
                            smallDieSummonRatio = cEffect / 100;
                            break;
                        case 111:
                            var seq1 = DOTween.Sequence();
                            var oriScaleX = transform.localScale.x;
                            // Pulses the scale from the current x down to zero and back, each half
                            // lasting `cEffect` seconds, looping without end.
                            seq1.Append(transform.DOScale(new Vector2(0, 0), cEffect)).Append(transform.DOScale(new Vector2(oriScaleX, oriScaleX), cEffect)).SetLoops(-1);
                            seq1.Play();
                            break;
                        case 112:
                            bulletChangeSideRatio = cEffect;
                            break;
                        case 113:
                            // Speeds up the whole game; `destroyAfterBoom` puts `timeScaleBase`
                            // back to 1 when the fight ends on the map path.
                            gc.tools.timeScaleBase = 1.5f;
                            Time.timeScale = 1.5f;
                            break;
                        case 114:
                            giantState = cEffect;
                            break;
                    }
                }                
            }
        }
        else
        {
            fightState = false;
        }
    }

    /// <summary>
    /// Runs only while this enemy and the fight are both active and neither a stun nor a player
    /// time pause is in force, so every timer below freezes during those states.
    /// </summary>
    private void Update()
    {
        if (fightState && gc.fightState && !dizzyState && !gc.selfTimePauseState)//战斗状态
        {
            schAttack += Time.deltaTime;
            atkSpeed = getAttackSpeed();
            // Fires when the elapsed time passes the interval, e.g. attackSpeedBase 2 over a ratio
            // sum of 1.5 gives a volley every 1.33 s; an empty cannon list never fires.
            if ((schAttack > atkSpeed) && (aiCannon.Length != 0))
            {
                schAttack = 0;
                if (isBoss)
                {
                    gc.tools.playAudio("enemyShot", false, gc.sc.sfxVolume);
                }
                for (int a = 0; a < aiCannon[shotIndex].Length; a++)
                {
                    shotOnce(a);
                }
                shotIndex++;
                if (shotIndex >= aiCannon.Length)
                {
                    shotIndex = 0;
                }
            }
            bloodSch += Time.deltaTime;
            // Once per second, deals a global fraction of max health as damage, then heals by this
            // enemy's recovery ratio plus the boss-wide bonus.
            if (bloodSch > 1)
            {
                bloodSch = 0;
                changeBlood(0, (int)(bloodMax * gc.enemySchDamageRatio));
                changeBlood(1, (int)(bloodMax * (schRecoverRatio + (isBoss ? gc.bossEnemyRecoverRatio : 0))));
            }
            if (skillSpeed != -1)
            {
                schSkill += Time.deltaTime;
                // The skill bar fills from 0 to 1 over the cooldown; an egg timer below writes the
                // same bar.
                skillBarNow.fillAmount = schSkill / skillSpeed;
                if (schSkill > skillSpeed)
                {
                    schSkill = 0;
                    useSkill();
                }
            }
            // Only eggs get an `eggTime`. When it runs out, the boss that laid the egg is shown
            // and fighting again with the egg's remaining health as its new max, and the egg
            // removes itself.
            if (eggTime > 0)
            {
                schEgg += Time.deltaTime;
                skillBarNow.fillAmount = schEgg / eggTime;
                if (schEgg > eggTime)
                {
                    schEgg = 0;
                    father.SetActive(true);
                    father.GetComponent<CanvasGroup>().alpha = 1;
                    father.GetComponent<enemyControl>().fightState = true;
                    father.GetComponent<enemyControl>().changeBlood(3, bloodNow);
                    Destroy(gameObject);
                }
            }
            if (isBoss)
            {
                // Moves 100 units per second times direction and speed bonus, e.g. moveSpeedRatio
                // 0.6 gives 160/s, and turns around past ±300 on x; with side 0 the boss stays
                // put.
                GetComponent<RectTransform>().anchoredPosition = new Vector2(GetComponent<RectTransform>().anchoredPosition.x + 100 * Time.deltaTime * side * (1 + moveSpeedRatio), GetComponent<RectTransform>().anchoredPosition.y);
                if ((GetComponent<RectTransform>().anchoredPosition.x > 300 && side > 0) || (GetComponent<RectTransform>().anchoredPosition.x < -300 && side < 0))
                {
                    side = -side;
                }
            }
        }
    }

    /// <summary>
    /// Runs the first captain's timed skill, chosen by effect codes below 100, with `effect[1]` as
    /// its duration, percentage or distance. It shows the skill dialog and shakes the camera first,
    /// so it must only be called when `captainId` is non-null.
    /// </summary>
    public void useSkill()
    {
        float factor = gc.tools.enemyConfig[captainId[0]].effect[1];
        var attack = getAttack();
        showDialog(gc.tools.enemyConfig[captainId[0]].skillDialog);
        gc.shakeCamera(1, 10, 10);
        switch (gc.tools.enemyConfig[captainId[0]].effect[0])
        {
            case 0:
                // Freezes the player's tweens and drag for `factor` seconds. The coroutine runs on
                // `gc` so it still finishes if this enemy is destroyed, and it lifts the pause
                // flag only if the fight is still on.
                gc.enemyTimePauseState = true;
                gc.onDragState = false;
                foreach (var each in gc.commonGroupFather)
                {
                    each.transform.DOPause();
                }
                gc.garbagePlant.transform.DOPause();
                for (int a = 0; a < 10; a++)
                {
                    gc.garbageGroup[a].transform.DOPause();
                }
                gc.StartCoroutine(endTimePause());
                IEnumerator endTimePause()
                {
                    yield return new WaitForSeconds(factor);
                    if (gc.fightState)
                    {
                        gc.enemyTimePauseState = false;
                    }
                    foreach (var each in gc.commonGroupFather)
                    {
                        each.transform.DOPlay();
                    }
                    gc.garbagePlant.transform.DOPlay();
                    for (int a = 0; a < 10; a++)
                    {
                        gc.garbageGroup[a].transform.DOPlay();
                    }
                }
                break;
            case 1:
                // Spawns an effect that grows to 120 times its size over 0.3 s and is removed once
                // the tween ends.
                var thisSLTS = gc.tools.setAObject(gc.tools.loadPrefab("shinlatensei"), transform, new Vector2(0, 130));
                thisSLTS.transform.DOScale(new Vector2(120, 120), 0.3f);
                Destroy(thisSLTS, 0.3f);
                break;
            case 2:
                // Summons a random common enemy from the config pool at a random spot within ±300
                // on each axis, with no captain.
                var natureEnemy = gc.tools.setAObject(gc.tools.loadPrefab("enemy/enemy" + gc.tools.constConfig[0].randCommonEnemyPool[Random.Range(0, gc.tools.constConfig[0].randCommonEnemyPool.Length)]), gc.extraGroup, new Vector2(Random.Range(-300, 300), Random.Range(-300,300)));
                natureEnemy.GetComponent<enemyControl>().initEnemy(null, gc, false, true);
                break;
            case 3:
                gc.onDragState = false;
                gc.cantControlState = true;
                gc.StartCoroutine(endCantControl());
                // Moves the player plane toward this enemy by `factor` scaled to screen width over
                // 720, using the unit vector from plane to enemy, e.g. factor 100 on a 1440-wide
                // screen moves it 200 units. Control is blocked for the same 0.2 s as the move.
                var thisX = ((factor * Screen.width / 720) * (transform.position.x - gc.fightPlane.transform.position.x)) / Mathf.Sqrt((transform.position.x - gc.fightPlane.transform.position.x) * (transform.position.x - gc.fightPlane.transform.position.x) + (transform.position.y - gc.fightPlane.transform.position.y) * (transform.position.y - gc.fightPlane.transform.position.y));
                var thisY = ((factor * Screen.width / 720) * (transform.position.y - gc.fightPlane.transform.position.y)) / Mathf.Sqrt((transform.position.x - gc.fightPlane.transform.position.x) * (transform.position.x - gc.fightPlane.transform.position.x) + (transform.position.y - gc.fightPlane.transform.position.y) * (transform.position.y - gc.fightPlane.transform.position.y));
                gc.fightPlane.transform.DOMove(new Vector2(gc.fightPlane.transform.position.x + thisX, gc.fightPlane.transform.position.y + thisY), 0.2f);
                IEnumerator endCantControl()
                {
                    yield return new WaitForSeconds(0.2f);
                    if (gc.fightState)
                    {
                        gc.cantControlState = false;
                    }
                }
                break;
            case 4:
                var baseBullet = gc.tools.setAObject(gc.tools.loadPrefab("bullet/darkSlash"), gc.enemyBulletFather, new Vector2(0,0));
                // Damage is `factor` percent of attack, e.g. attack 200 and factor 150 give 300;
                // flight speed is 1500 reduced by the global bullet slow ratio.
                baseBullet.AddComponent<bullet>().initBullet("darkSlash", false, (int)(attack * factor / 100), 1500 * (1 - gc.enemyBulletFlySpeedRatio), 180, 0, gc, true, 0, false, gameObject);
                break;
            case 5:
                var longBullet = gc.tools.setAObject(gc.tools.loadPrefab("bullet/longBullet"), transform, new Vector2(0, 0));
                longBullet.GetComponent<longBullet>().initLongBullet(false, gc, (int)(attack * factor / 100), 1, gameObject);
                break;
            case 6:
                // Heals `factor` percent of max health, capped at max by `changeBlood`.
                changeBlood(1, (int)(bloodMax * factor / 100));
                break;
            case 7:
                // Sends seven cars in a row, 100 apart from x = -300 to 300, down from y 700 to
                // -700 over 3 s, each with `factor` percent of this boss's max health.
                for (int each = 0; each < 7; each++)
                {
                    var thisBattleCar = gc.tools.setAObject(gc.tools.loadPrefab("enemy/battleCar"), gc.extraGroup, new Vector2(-300 + 100 * each, 700));
                    thisBattleCar.GetComponent<enemyControl>().initEnemy(null, gc, false, true);
                    thisBattleCar.GetComponent<enemyControl>().changeBlood(3, (int)(bloodMax * factor / 100));
                    thisBattleCar.transform.DOLocalMoveY(-700, 3);
                }
                break;
            case 8:
                // Halves current health and attack bonus, then clones itself; the clone gets the
                // halved current health as its current value while its max comes fresh from
                // `initEnemy`.
                changeBlood(2, bloodNow / 2);
                attackChangeRatio /= 2;
                transform.localScale = new Vector2(transform.localScale.x / 2, transform.localScale.x / 2);
                var go = Instantiate(gameObject);
                gc.enemyBossNow.Add(go.GetComponent<enemyControl>());
                go.transform.SetParent(gc.bossGroup);
                go.transform.position = transform.position;
                go.GetComponent<enemyControl>().initEnemy(captainId, gc, true, true);
                go.GetComponent<enemyControl>().changeBlood(2, bloodNow);
                go.GetComponent<enemyControl>().atkSpeedRatio = atkSpeedRatio;
                go.GetComponent<enemyControl>().moveSpeedRatio = moveSpeedRatio;
                go.GetComponent<enemyControl>().side = -side;
                break;
            case 9:
                var sheild = gc.tools.setAObject(gc.tools.loadPrefab("bullet/allEffect"), gc.fightNode.transform, new Vector2(0, 0));
                sheild.GetComponent<allDamage>().initAllDamage(factor, gc, false, 2, gameObject);
                // The damage effect lasts only until the next physics step, so it should hit once
                // rather than linger.
                StartCoroutine(destroyNextFrame());
                IEnumerator destroyNextFrame()
                {
                    yield return new WaitForFixedUpdate();
                    Destroy(sheild);
                }
                break;
            case 10:
                // Hidden for `factor` seconds; visibility comes back only if the fight is still
                // running.
                hideState = true;
                GetComponent<CanvasGroup>().alpha = 0;
                StartCoroutine(endHide());
                IEnumerator endHide()
                {
                    yield return new WaitForSeconds(factor);
                    if (gc.fightState)
                    {
                        hideState = false;
                        GetComponent<CanvasGroup>().alpha = 1;
                    }
                }
                break;
            case 11:
                gc.sleepState = true;
                gc.onDragState = false;
                gc.StartCoroutine(endSleep());
                IEnumerator endSleep()
                {
                    yield return new WaitForSeconds(factor);
                    if (gc.fightState)
                    {
                        gc.sleepState = false;
                    }
                }
                break;
            case 12:
                // Permanently raises attack, attack speed and move speed by `factor` percent each
                // time the skill fires, so repeated casts stack.
                attackChangeRatio += factor / 100;
                atkSpeedRatio += factor / 100;
                moveSpeedRatio += factor / 100;
                break;
        }
    }

    /// <summary>
    /// Fires one bullet from cannon `pos` of the current group, aimed along that cannon's z
    /// rotation. Speed is 1000 × (1 − global slow + boss or common bonus), e.g. slow 0.2 and bonus
    /// 0.1 give 900. Bullets carry the stun value from captain effect 100 and are doubled in size
    /// in giant mode.
    /// </summary>
    public void shotOnce(int pos)
    {
        int attack = getAttack();
        var key = "bullet3";
        if (!isBoss)
        {
            key = "bullet4";
        }
        var bl = gc.tools.getABullet(key, false, attack, 1000 * (1 - gc.enemyBulletFlySpeedRatio + (isBoss ? gc.bossEnemyBulletSpeedRatio : gc.commonEnemyBulletSpeedRatio)), aiCannon[shotIndex][pos].transform.eulerAngles.z, false, 0, false, gameObject, bulletDizzy);
        bl.transform.SetParent(gc.enemyBulletFather);
        bl.transform.position = aiCannon[shotIndex][pos].transform.position;
        if (haveGiant)
        {
            bl.transform.localScale = new Vector2(2, 2);
        }
    }

    /// <summary>
    /// Types: 0 damage reduced by `defRatio`, 1 heal capped at max (-1 means full), 2 set current,
    /// 3 set current and max. After any type, zero health runs the death logic once and the bar
    /// refreshes; the bar divides by `bloodMax`, so callers must not leave it at 0.
    /// </summary>
    public void changeBlood(int type, int num)
    {
        switch (type)
        {
            case 0:
                // Example: 100 damage with `defRatio` 0.3 removes 70.
                bloodNow -= (int)(num * (1 - defRatio));
                gc.tools.playAudio("hit", false, gc.sc.sfxVolume);
                if (bloodNow <= 0)
                {
                    bloodNow = 0;
                }else if (bloodNow <= (bloodMax / 2) && changeBody)
                {
                    fightState = false;
                    changeBody = false;
                    var go1 = gc.tools.setAObject(gc.tools.loadPrefab("enemy/wudilong"), gc.bossGroup, new Vector2(0,0));
                    var com1 = go1.GetComponent<enemyControl>();
                    com1.transform.position = transform.position;
                    com1.initEnemy(captainId, gc, true, true, gameObject, 1);
                    com1.changeBlood(2, bloodNow);
                    com1.changeBody = false;
                    com1.atkSpeedRatio = atkSpeedRatio;
                    com1.attackChangeRatio = attackChangeRatio;
                    com1.moveSpeedRatio = moveSpeedRatio;
                    com1.schRecoverRatio = schRecoverRatio;
                    gameObject.SetActive(false);
                    com1.wudiState = true;
                    com1.setWudi(0.5f);
                }else if (bloodNow <= (bloodMax / 2) && giantState != 0 && !haveGiant)
                {
                    GetComponent<RectTransform>().anchoredPosition = new Vector2(0, GetComponent<RectTransform>().anchoredPosition.y);
                    transform.localScale = new Vector2(1.5f, 1.5f);
                    transform.position = new Vector2(transform.position.x, transform.position.y - (400 * 320/Screen.height));
                    defRatio = giantState / 100;
                    haveGiant = true;
                }
                break;
            case 1:
                if (num == -1)
                {
                    bloodNow = bloodMax;
                }
                else
                {
                    bloodNow += num;
                    if (bloodNow >= bloodMax)
                    {
                        bloodNow = bloodMax;
                    }
                }
                break;
            case 2:
                bloodNow = num;
                break;
            case 3:
                // Used after cloning, splitting or egg laying to give a new object a set health
                // pool.
                bloodNow = bloodMax = num;
                break;
        }
        // Death; `fadeOut` stays true unless a common enemy is reborn below.
        if(bloodNow == 0)
        {
            fightState = false;
            bool fadeOut = true;
            if (isBoss)
            {
                gc.tools.playAudio("bigBoom", false, gc.sc.sfxVolume);
                gc.shakeCamera(1, 10, 10);
                endBoom.SetActive(true);
                // Effect 104 lays an egg holding `eggBloodRatio` of max health with a 10 s timer;
                // the boss hides instead of dying, and `Update` on the egg revives it.
                if (eggBloodRatio > 0)
                {
                    fightState = false;
                    var egg = gc.tools.setAObject(gc.tools.loadPrefab("enemy/egg"), gc.bossGroup, new Vector2(0, 0));
                    var com = egg.GetComponent<enemyControl>();
                    com.transform.position = transform.position;
                    com.initEnemy(null, gc, true, true, gameObject, 2);
                    com.changeBlood(3, (int)(eggBloodRatio * bloodMax));
                    com.eggTime = 10;
                    com.skillBar.SetActive(true);
                    gameObject.SetActive(false);
                    com.setWudi(0.5f);
                }
                else
                {
                    // A swapped body or egg that dies also ends its `father` by setting that
                    // object's health to 0 with the egg path off, so it runs its own death logic.
                    if (summonType == 1 || summonType == 2)
                    {
                        father.GetComponent<enemyControl>().eggBloodRatio = 0;
                        father.GetComponent<enemyControl>().changeBlood(2, 0);
                    }
                    bool bossLeft = false;
                    // The fight ends only when no boss in `gc.enemyBossNow` is still fighting;
                    // objects hidden by an egg or swap are not fighting and do not count.
                    for (int a = 0; a < gc.enemyBossNow.Count; a++)
                    {
                        if (gc.enemyBossNow[a].fightState)
                        {
                            bossLeft = true;
                        }
                    }
                    if (!bossLeft)
                    {
                        gc.fightState = false;
                        // Inactive objects cannot start coroutines, so hidden ones skip the timed
                        // removal and the end-of-fight handling.
                        if (gameObject.activeInHierarchy)
                        {
                            StartCoroutine(destroyAfterBoom(false));
                            // In universe 3 with enemy type 0, each mission whose colour or face
                            // entry matches an owned yoke, where the count divided by that yoke's
                            // config number is above zero, gains one progress, saved at once
                            // through ES3.
                            if (gc.enemyTypeNow == 0 && gc.universeNum == 3)
                            {
                                for (int a = 0; a < gc.sc.mission.Count; a++)
                                {
                                    for (int c = 0; c < gc.colorYoke.Count; c++)
                                    {
                                        if (gc.sc.mission[a][0] == gc.colorYoke[c][0] && (gc.colorYoke[c][1] / gc.tools.yokeConfig[gc.colorYoke[c][0]].yokeNum[0] > 0))
                                        {
                                            gc.sc.mission[a][2] += 1;
                                            ES3.Save("mission", gc.sc.mission, gc.sc.settings);
                                        }
                                    }
                                    for (int b2 = 0; b2 < gc.faceYoke.Count; b2++)
                                    {
                                        if (gc.sc.mission[a][1] == gc.faceYoke[b2][0] && (gc.faceYoke[b2][1] / gc.tools.yokeConfig[gc.faceYoke[b2][0]].yokeNum[0] > 0))
                                        {
                                            gc.sc.mission[a][2] += 1;
                                            ES3.Save("mission", gc.sc.mission, gc.sc.settings);
                                        }
                                    }
                                }
                            }
                            // Every third universe clears the wing effects and adds 2 growth
                            // steps, making later enemies stronger.
                            if (gc.enemyTypeNow == 0 && gc.universeNum % 3 == 0)
                            {
                                gc.wingEffect = new System.Collections.Generic.List<int[]>();
                                gc.setWingEffect();
                                gc.growStep += 2;
                            }
                        }
                    }
                    else
                    {
                        if (gameObject.activeInHierarchy)
                        {
                            StartCoroutine(destroyAfterBoom(true));
                        }
                    }
                }
            }
            else
            {
                gc.tools.playAudio("smallBoom", false, gc.sc.sfxVolume);
                endBoom.SetActive(true);
                // Only a first death drops a mana ball. Example: 30 enemies per group over 16 s
                // gives 270 / (30 / 2) = 18 as the rate passed to `getAManaBall`.
                if (rebornState == true)
                {
                    int rate = (int)(270 / (gc.commonGroupEnemyNum / (gc.commonGroupEnemyTime / 8f)));
                    var t = gc.tools.getAManaBall(rate);
                    t.transform.SetParent(gc.otherFather);
                    t.transform.position = transform.position;
                }
                for (int a = 0; a < gc.enemyBossNow.Count; a++)
                {
                    // Each boss with this effect heals by its share of max health and gains 0.05
                    // attack bonus whenever a common enemy dies.
                    if (gc.enemyBossNow[a].smallDieStrongHealth > 0 && !isBoss)
                    {
                        gc.enemyBossNow[a].changeBlood(1, (int)(gc.enemyBossNow[a].bloodMax * gc.enemyBossNow[a].smallDieStrongHealth));
                        gc.enemyBossNow[a].attackChangeRatio += 0.05f;
                    }
                    // The first matching boss revives this common enemy once at the ratio of its
                    // max health, e.g. 0.5 of 400 gives 200, with attack bonus set to ratio − 1,
                    // half transparent and without the fade.
                    if (gc.enemyBossNow[a].smallDieSummonRatio > 0 && rebornState == true && !isBoss)
                    {
                        fightState = true;
                        bloodNow = (int)(bloodMax * gc.enemyBossNow[a].smallDieSummonRatio);
                        attackChangeRatio = gc.enemyBossNow[a].smallDieSummonRatio - 1;
                        rebornState = false;
                        GetComponent<CanvasGroup>().alpha = 0.5f;
                        fadeOut = false;
                    }
                }
            }
            if (fadeOut)
            {
                GetComponent<CanvasGroup>().DOFade(0, 0.5f);
            }
        }
        bloodBar.fillAmount = (float)bloodNow / bloodMax;
    }

    /// <summary>
    /// Touching the player plane while both are fighting: a boss deals the plane's full current
    /// health, and a common enemy deals its own current health and takes that much damage itself.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (fightState && gc.fightState && other.tag == "self" && !gc.selfHideState)
        {
            if (isBoss)
            {
                gc.changeBlood(0, gc.planeBloodNow, gameObject);
            }
            else
            {
                gc.changeBlood(0, bloodNow, gameObject);
                changeBlood(0, bloodNow);
            }
        }
    }

    /// <summary>
    /// Base attack times one plus the personal, global and boss-or-common bonuses, e.g. 100 × (1 +
    /// 0.2 + 0.1 + 0.2) = 150.
    /// </summary>
    public int getAttack()
    {
        return (int)(attackBase * (1 + attackChangeRatio + gc.allEnemyABRatio + (isBoss ? gc.bossEnemyAttackRatio : gc.commonEnemyAttackRatio)));
    }

    /// <summary>
    /// Seconds between volleys: the base interval divided by the speed ratio plus the
    /// boss-or-common bonus, so larger ratios fire faster.
    /// </summary>
    public float getAttackSpeed()
    {
        return attackSpeedBase / (atkSpeedRatio + (isBoss ? gc.bossEnemyAttackSpeedRatio : gc.commonEnemyAttackSpeedRatio));
    }

    /// <summary>
    /// Waits 1 s for the explosion, then removes the enemy. If it was the last boss, it ends the
    /// game in story universe 3 or returns to the map, resetting the time scale and, for enemy type
    /// 0, switching back to the fight music.
    /// </summary>
    IEnumerator destroyAfterBoom(bool bossLeft)
    {
        yield return new WaitForSeconds(1);
        Destroy(gameObject);
        if (!bossLeft)
        {
            if (gc.enemyTypeNow == 0 && gc.universeNum == 3 && gc.gameMode == 0)
            {
                gc.endGame(true, 2);
            }
            else
            {
                gc.tools.timeScaleBase = 1;
                gc.showMap(true);
                if (gc.enemyTypeNow == 0)
                {
                    gc.fightBgm.Play();
                    gc.bossBgm.Stop();
                }
            }
        }
    }

    /// <summary>
    /// Resets the bubble to zero scale and stops its running tweens before showing new text, so
    /// overlapping calls restart the pop-in; it grows over 0.2 s, holds about a second, then
    /// shrinks.
    /// </summary>
    public void showDialog(string key)
    {
        selfDialog.localScale = new Vector2(0, 0);
        selfDialogText.text = gc.tools.getLocalString(key);
        selfDialog.DOKill();
        StartCoroutine(dialogAnim());
        IEnumerator dialogAnim()
        {
            selfDialog.DOScale(new Vector2(1, 1), 0.2f);
            yield return new WaitForSeconds(1.2f);
            selfDialog.DOScale(new Vector2(0, 0), 0.2f);
        }
    }

    /// <summary>
    /// Sets `wudiState` for `time` seconds, then clears it.
    /// </summary>
    public void setWudi(float time)
    {
        wudiState = true;
        StartCoroutine(endWudi());
        IEnumerator endWudi()
        {
            yield return new WaitForSeconds(time);
            wudiState = false;
        }
    }
}
