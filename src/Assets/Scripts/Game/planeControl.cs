/*
 * Runs the player's plane during a fight. Each frame, while both this object and gc are in
 * fightState, timers fire cannon volleys from six slots and wing volleys from two wing nodes, and
 * apply damage once per second while the plane is inside a "damageArea". shotOnce routes by pos: a
 * slot index goes to shoot, -1 to shootWing, -2 to shootMid. Each coroutine fires continueNum+1
 * bursts 0.2 s apart. Each burst is a fan of lrExtraNum*2+1 angles with doubleNum+1 side-by-side
 * bullets per angle. Damage comes from getAttack and getWingAttack, which read gc's config and
 * buffers. initPlane resets all timers and flags before a fight.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using UnityEngine.UI;

public class planeControl : MonoBehaviour
{
    public gameControl gc;
    /// <summary>
    /// Both six-slot arrays use the same indexes as gc.planeHuai.
    /// </summary>
    public GameObject[] shotCannon = new GameObject[6];
    public bool[] activeState = new bool[6];
    public bool fightState;
    /// <summary>
    /// Seconds since the last cannon volley.
    /// </summary>
    float schAttack;
    public float schWing;
    /// <summary>
    /// Seconds counted toward the next one-second damage tick while qianrenState is true.
    /// </summary>
    public float qianrenSch;
    public bool qianrenState;

    public void initPlane()
    {
        for (int i = 0; i < 6; i++)
        {
            // A first entry of -1 marks an empty slot, so its cannon is hidden.
            if (gc.planeHuai[i][0] != -1)
            {
                shotCannon[i].SetActive(true);
            }
            else
            {
                shotCannon[i].SetActive(false);
            }
            // Set for every slot, including empty ones. Firing still checks planeHuai.
            activeState[i] = true;
        }
        fightState = true;
        qianrenSch = 0;
        schAttack = 0;
        qianrenState = false;
        gc.onDragState = false;
        schWing = 0;
        transform.Find("mid").GetComponent<Image>().color = new Color(255, 255, 255, 255);
    }

    // Update is called once per frame
    void Update()
    {
        if (fightState&&gc.fightState)
        {
            // Only the cannon timer stops during pause, sleep or dizziness; the wing and damage
            // timers below keep running.
            if (!gc.enemyTimePauseState&&!gc.sleepState&&!gc.dizzyState)
            {
                schAttack += Time.deltaTime;
                // Interval = base / (1 + change), e.g. a base of 1 s with change 0.25 gives 0.8 s.
                if (schAttack >= gc.planeAttackSpeedBase / (1 + gc.planeAttackSpeedChange))
                {
                    // Reset to zero rather than reduced by the interval, so any overshoot in this
                    // frame is dropped.
                    schAttack = 0;
                    for (int i = 0; i < 6; i++)
                    {
                        if (activeState[i] && gc.planeHuai[i][0] != -1)
                        {
                            // Each volley is one untracked shot plus canTrack[i] tracked shots,
                            // all with the same slot modifiers.
                            shotOnce(i, gc.cannonScale[i], gc.isBlock[i], gc.canCross[i], gc.hpMaxDamage[i], false, gc.continueNum[i], gc.doubleNum[i], gc.lrExtraNum[i], attackAddPiu: gc.attackAddPiu[i]);
                            for (int j = 0; j < gc.canTrack[i]; j++)
                            {
                                shotOnce(i, gc.cannonScale[i], gc.isBlock[i], gc.canCross[i], gc.hpMaxDamage[i], true, gc.continueNum[i], gc.doubleNum[i], gc.lrExtraNum[i], attackAddPiu: gc.attackAddPiu[i]);
                            }
                        }
                    }
                }
            }
            schWing += Time.deltaTime;
            if (schWing >= gc.wingAttackSpeed / (1 + gc.wingAttackSpeedRatio))
            {
                schWing = 0;
                // pos -1 selects the wing branch in shotOnce. The cannon-only arguments are passed
                // as zero or false.
                shotOnce(-1, 0, 0, false, 0, false, gc.wingContineNum, gc.wingDoubleNum, gc.wingExtraNum);
            }
            if (qianrenState)
            {
                qianrenSch += Time.deltaTime;
                // A tick fires once the timer passes 1 s. Its damage is the sum of qianrenDamage
                // over all current bosses, e.g. 30 + 20 = 50.
                if(qianrenSch>1)
                {
                    qianrenSch = 0;
                    int damage = 0;
                    for (int i = 0; i < gc.enemyBossNow.Count; i++)
                    {
                        damage += gc.enemyBossNow[i].qianrenDamage;
                    }
                    gc.changeBlood(0, damage);
                }
            }
        }
    }

    public void shotOnce(int pos, float scale = 0, float blockRatio = 0, bool canCross = false, float hpMaxDamage = 0, bool canTrack = false, int continueNum = 0, int doubleNum = 0, int lrExtraNum = 0, float extraRatio = 0, int extraNum = 0, float dizzyTime = 0, float attackAddPiu = 0)
    {
        if (pos != -1 && pos != -2)
        {
            // The sound plays even when canAttackState blocks the shot.
            gc.tools.playAudio("shot", false, gc.sc.sfxVolume);
            if (gc.canAttackState[pos])
            {
                // Computed once per call and shared by every burst, e.g. (100 + 20) × (1 + 0.5) =
                // 180.
                int attack = (int)((getAttack(pos) + extraNum) * (1 + extraRatio));
                for (int i = 0; i < continueNum + 1; i++)
                {
                    StartCoroutine(shoot(i, pos, scale, lrExtraNum, doubleNum, blockRatio, canCross, hpMaxDamage, canTrack, dizzyTime, attackAddPiu, attack));
                }
            }
        }
        else
        {
            if (pos == -1)
            {
                // j selects one of the two entries of gc.wingNodeFatherArray; each node fires its
                // own continueNum+1 bursts.
                for (int j = 0; j < 2; j++)
                {
                    for (int i = 0; i < continueNum + 1; i++)
                    {
                        StartCoroutine(shootWing(i, extraNum, extraRatio, lrExtraNum, doubleNum, dizzyTime, attackAddPiu, j));
                    }
                }
            }
            else
            {
                gc.tools.playAudio("piu", false, gc.sc.sfxVolume);
                for (int i = 0; i < continueNum + 1; i++)
                {
                    StartCoroutine(shootMid(i, extraNum, extraRatio, lrExtraNum, doubleNum, dizzyTime, attackAddPiu, blockRatio, scale, canCross, hpMaxDamage, canTrack));
                }
            }
        }
    }

    /// <summary>
    /// Default level reads the equipped level in planeHuai[pos][1], which is 1-based. It also adds
    /// the mana-gauge bonuses: energyAllAttack only at a full gauge, and energyPerAttack once per
    /// whole third filled. Example: attackBase 40 × 1.25 = 50, plus suckAttack 10 = 60. extraAttack
    /// 0.25 and fill 0.5 give one third, times 0.25. The multiplier is 1.5, so 90. An explicit
    /// level is a 0-based index, and the gauge bonuses are left out.
    /// </summary>
    public int getAttack(int pos, int level = -1)
    {
        if (level == -1)
        {
            return (int)((gc.tools.huaiConfig[gc.planeHuai[pos][0]].attackBase[gc.planeHuai[pos][1] - 1]
                * (1 + (gc.gameMode == 0 ? gc.sc.huaiHealthDamageRatio : 0)) + gc.suckAttack[pos])
                * (1 + gc.extraAttack[pos] + (gc.manaFillImage.fillAmount == 1 ? gc.energyAllAttack[pos] : 0) + gc.energyPerAttack[pos] * (int)(gc.manaFillImage.fillAmount * 3)));
        }
        else
        {
            return (int)((gc.tools.huaiConfig[gc.planeHuai[pos][0]].attackBase[level]
                * (1 + (gc.gameMode == 0 ? gc.sc.huaiHealthDamageRatio : 0)) + gc.suckAttack[pos])
                * (1 + gc.extraAttack[pos]));
        }
    }

    public int getWingAttack()
    {
        // E.g. wingAttackBase 40 × 1.25 (mode 0 ratio) × 1.5 gives 75.
        return (int)(gc.wingAttackBase * (1 + (gc.gameMode == 0 ? gc.sc.huaiHealthDamageRatio : 0)) * (1 + gc.wingAttackRatio));
    }

    IEnumerator shoot(int i, int pos, float scale, int lrExtraNum, int doubleNum, float blockRatio, bool canCross, float hpMaxDamage, bool canTrack, float dizzyTime, float attackAddPiu, int attack)
    {
        // Burst i starts 0.2·i seconds after the call, so the bursts form a timed sequence.
        yield return new WaitForSeconds(0.2f * i);             //在此处执行间隔，而不要在加载时的循环中执行延时
        for (int j = 0; j < lrExtraNum * 2 + 1; j++)
        {
            for (int k = 0; k < doubleNum + 1; k++)
            {
                float disChange = 10;
                float rowDis = 20;
                // Fan offsets step by 10° around the cannon's own z angle: lrExtraNum 1 gives
                // -10°, 0° and +10°.
                float newRotation = shotCannon[pos].transform.localEulerAngles.z + (-lrExtraNum * disChange + j * disChange);
                // k - doubleNum/2 centres the row. With doubleNum 2, offsets are -1, 0 and 1 times
                // 20 units, scaled by Screen.width / 720, along the bullet's angle.
                Vector2 position = new Vector2(shotCannon[pos].transform.position.x + rowDis * (k - doubleNum / 2f) * Screen.width / 720 * Mathf.Cos(-newRotation / 180 * Mathf.PI),
                shotCannon[pos].transform.position.y - rowDis * (k - doubleNum / 2f) * Screen.width / 720 * Mathf.Sin(-newRotation / 180 * Mathf.PI));
                bullet Bullet = gc.tools.getABullet(gc.tools.huaiConfig[gc.planeHuai[pos][0]].bullet, true, attack, 1000, newRotation, canCross, hpMaxDamage, canTrack, gc.gameObject, dizzyTime, attackAddPiu);
                Bullet.transform.SetParent(gc.selfBulletFather);
                Bullet.transform.position = position;
                // Scale 0 leaves bullets at size 1; each unit of scale adds one to both axes.
                Bullet.transform.localScale = new Vector2(scale + 1, scale + 1);
                if (blockRatio > 0)
                {
                    // The attached block gets attack × blockRatio, truncated to int.
                    Bullet.transform.Find("block").GetComponent<block>().initBlock(true, (int)(attack*blockRatio), gc);
                }
            }
        }
    }

    IEnumerator shootWing(int i,int extraNum, float extraRatio, int lrExtraNum, int doubleNum, float dizzyTime, float attackAddPiu, int ind)
    {
        yield return new WaitForSeconds(0.2f * i);             //在此处执行间隔，而不要在加载时的循环中执行延时
        // Computed after the delay, unlike shoot, so later bursts use the wing stats current at
        // firing time.
        int attack = (int)((getWingAttack() + extraNum) * (1 + extraRatio));
        for (int j = 0; j < lrExtraNum * 2 + 1; j++)
        {
            for (int k = 0; k < doubleNum + 1; k++)
            {
                float disChange = 10;
                float rowDis = 20;
                // Angles are absolute, not relative to the wing node's rotation.
                float newRotation = -lrExtraNum * disChange + j * disChange;
                Vector2 position = new Vector2(gc.wingNodeFatherArray[ind].transform.position.x + rowDis * (k - doubleNum / 2f) * Screen.width / 720 * Mathf.Cos(-newRotation / 180 * Mathf.PI),
                gc.wingNodeFatherArray[ind].transform.position.y - rowDis * (k - doubleNum / 2f) * Screen.width / 720 * Mathf.Sin(-newRotation / 180 * Mathf.PI));
                bullet Bullet = gc.tools.getABullet("bullet1", true, attack, 1000, newRotation, false, 0, false, gc.gameObject, dizzyTime, attackAddPiu);
                Bullet.transform.SetParent(gc.selfBulletFather);
                Bullet.transform.position = position;
            }
        }
    }

    IEnumerator shootMid(int i, int extraNum, float extraRatio, int lrExtraNum, int doubleNum, float dizzyTime, float attackAddPiu, float blockRatio, float scale, bool canCross, float hpMaxDamage, bool canTrack)
    {
        yield return new WaitForSeconds(0.2f * i);             //在此处执行间隔，而不要在加载时的循环中执行延时
        // Sums getAttack over every filled slot and ignores canAttackState, e.g. three slots of
        // 100 give 300. That becomes 900 before extraNum is added.
        int attackSum = 0;
        for (int k = 0; k < 6; k++)
        {
            if (gc.planeHuai[k][0] != -1)
            {
                attackSum += getAttack(k);
            }
        }
        int attack = (int)((attackSum * 3 + extraNum) * (1 + extraRatio));
        for (int j = 0; j < lrExtraNum * 2 + 1; j++)
        {
            for (int k = 0; k < doubleNum + 1; k++)
            {
                float disChange = 10;
                float rowDis = 20;
                float newRotation = -lrExtraNum * disChange + j * disChange;
                Vector2 position = new Vector2(transform.position.x + rowDis * (k - doubleNum / 2f) * Screen.width / 720 * Mathf.Cos(-newRotation / 180 * Mathf.PI),
                transform.position.y - rowDis * (k - doubleNum / 2f) * Screen.width / 720 * Mathf.Sin(-newRotation / 180 * Mathf.PI));
                // Mid bullets travel at 2000, twice the cannon and wing speed.
                bullet Bullet = gc.tools.getABullet("piuBullet", true, attack, 2000, newRotation, canCross, hpMaxDamage, canTrack, gc.gameObject, dizzyTime, attackAddPiu);
                Bullet.transform.SetParent(gc.selfBulletFather);
                Bullet.transform.position = position;
                Bullet.transform.localScale = new Vector2(scale + 1, scale + 1);
                if (blockRatio > 0)
                {
                    Bullet.transform.Find("block").GetComponent<block>().initBlock(true, (int)(attack * blockRatio), gc);
                }
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // The flag changes only while fightState is true.
        if(other.tag == "damageArea")
        {
            if(fightState)
                qianrenState = true;
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if(other.tag == "damageArea")
        {
            if(fightState)
                qianrenState = false;
        }
    }
}
