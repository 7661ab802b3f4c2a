/*
 * Applies area damage when another 2D trigger collider enters this object. initAllDamage must run
 * before any collision, because OnTriggerEnter2D reads gc without a null check. Nothing happens
 * unless gc.fightState is set. After that, the effect depends on isSelf and eventType.
 * Player-owned type 0 damages fighting enemies and enemy blocks by the truncated damage value.
 * Enemy-owned type 1 deals a percentage of a fighting enemy's bloodMax. Enemy-owned type 2 calls
 * changeBlood(2, 0) on fighting non-boss enemies and, if father exists, deals percentage damage to
 * father and raises its attackChangeRatio by 0.2. Any other combination does nothing.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class allDamage : MonoBehaviour
{
    //父物体
    [HideInInspector]
    public gameControl gc = null;
    //造成的伤害
    [HideInInspector]
    public float damage = 0;
    //是否是玩家的
    [HideInInspector]
    public bool isSelf;
    //type为0，正常伤害；type为1，最大生命值伤害；type为2转化伤害
    public int eventType = 0;
    //产生者
    public GameObject father = null;
    //初始化
    public void initAllDamage(float d,gameControl g,bool Is,int et,GameObject fa)
    {
        gc = g;
        damage = d;
        Debug.Log(damage);
        isSelf = Is;
        eventType = et;
        father = fa;
    }
    //有碰撞
    void OnTriggerEnter2D(Collider2D other)
    {
        //进入战斗状态
        if(gc.fightState)
        {
            //是玩家的技能
            if(isSelf)
            {
                switch(eventType)
                {
                    case 0:
                        //打敌人
                        if (other.tag == "enemy"&& other.GetComponent<enemyControl>().fightState)
                        {
                            // The (int) cast truncates the float damage, so a damage of 12.7
                            // removes 12.
                            other.GetComponent<enemyControl>().changeBlood(0,(int)damage);
                        }
                        if (other.tag == "enemyBlock")
                        {
                            other.GetComponent<block>().changeBlood((int)damage);
                        }
                        break;
                }
            }
            else//敌人的需要攻击的地方
            {
                switch (eventType)
                {
                    case 0:

                        break;
                    //最大生命比率伤害
                    case 1:
                        if (other.tag == "enemy" && other.GetComponent<enemyControl>().fightState)
                        {
                            // Here damage is a percentage of the target's maximum: damage 10
                            // against bloodMax 500 gives 10 / 100 * 500 = 50. Because damage is a
                            // float, the division does not truncate before the multiply.
                            other.GetComponent<enemyControl>().changeBlood(1,(int)(damage/100* other.GetComponent<enemyControl>().bloodMax));
                        }
                        break;
                    case 2:
                        //转换伤害
                        if (other.tag == "enemy" && other.GetComponent<enemyControl>().fightState&& !other.GetComponent<enemyControl>().isBoss)
                        {
                            other.GetComponent<enemyControl>().changeBlood(2, 0);
                            if(father)
                            {
                                father.GetComponent<enemyControl>().changeBlood(1, (int)(damage / 100 * father.GetComponent<enemyControl>().bloodMax));
                                father.GetComponent<enemyControl>().attackChangeRatio += 0.2f;
                            }
                        }
                        break;
                }
            }
        }
    }
}
