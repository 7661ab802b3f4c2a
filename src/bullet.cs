/*
 * A reusable projectile taken from and returned to a pool in tools, identified by key. initBullet
 * resets visuals and all state, tags the bullet by side, and may pick a homing target. Update
 * moves it each frame along angle, unless a time pause applies. It can also home in on a target,
 * deflect once, or fade. OnTriggerEnter2D applies damage and side effects by side and the other
 * collider's tag. recycle then stops the bullet at once and, after a delay, returns it to
 * tools.recycleABullet under key.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class bullet : MonoBehaviour
{
    //存取路
    public string key;
    //是否是玩家的子弹
    public bool isSelf;
    //攻击力
    public int attack = 0;
    //飞行速度
    public float flySpeed = 0;
    //运动角度
    public float angle = 0;
    //管理类
    public Tools tools;
    //当前第几个子弹
    public int index = 0;
    //激活状态
    public bool activeState = false;
    //击中敌人不用消失，穿过去
    public bool canCross = false;
    //子弹持有者
    public gameControl gc = null;
    //造成真实伤害的最大生命值比率
    public float hpMaxDamage = 0f;
    //追踪目标
    public bool canTrack = false;
    public enemyControl trackTarget = null;
    //生成子弹的父物体
    public GameObject father = null;
    //碰boss弧形移动机会
    public bool changeSideState = false;
    //眩晕时间
    public float dizzyTime = 0;
    //回蓝比率
    public float attackAddPiu = 0;

    //子弹消失计时
    private float hideTimeSch = 0f;
    //子弹活了有多久
    private float flyTime = 0f;
    //回收协程
    private Coroutine recycleCoroutine;
    //初始化子弹
    public void initBullet(string Ke,bool IS,int At,float FS,float An,int In,gameControl GC,bool cc,float hpD,bool cT, GameObject fa,float dT = 0,float aAP = 0)
    {
        transform.localScale = new Vector3(1f,1f,1f);
        // Stops tweens left over from a previous use, such as the DOFade below, so a reused bullet
        // starts opaque.
        transform.DOKill();
        GetComponent<Image>().color = new Color(1, 1, 1, 1f);
        if (transform.Find("hit"))
        {
            transform.Find("hit").gameObject.SetActive(false);
        }
        key = Ke;
        isSelf = IS;
        attack = At;
        flySpeed = FS;
        angle = An;
        index = In;
        gc = GC;
        canCross = cc;
        hpMaxDamage = hpD;
        tools = gc.tools;
        canTrack = cT;
        dizzyTime = dT;
        attackAddPiu = aAP;
        if (isSelf)
        {
            tag = "selfBullet";

        }
        else
        {
            tag = "enemyBullet";
        }
        transform.eulerAngles = new Vector3(0, 0, angle);
        // Tracking is kept only during a fight and only if at least one enemyBossNow entry is in
        // fight state. That condition lets the random pick loop below end.
        canTrack = canTrack && gc.fightState && gc.enemyBossNow.Exists(e => e.fightState);
        if (canTrack)
        {
            do
            {
                // The int overload of Random.Range excludes its maximum, so the index runs from 0
                // to Count - 1. Picks repeat until they land on an entry in fight state.
                trackTarget = gc.enemyBossNow[Random.Range(0, gc.enemyBossNow.Count)];
            }
            while(!trackTarget.fightState);
        }
        father = fa;
        activeState = true;
        hideTimeSch = 0f;
        flyTime = 0f;
        transform.localScale = new Vector2(1f,1f);
        GetComponent<Image>().color = new Color(1, 1, 1, 1f);
        if(father&&father.GetComponent<enemyControl>())
        {
            // Any positive bulletChangeSideRatio on the owner gives this bullet one chance to
            // deflect early in its flight.
            if(father.GetComponent<enemyControl>().bulletChangeSideRatio>0)
            {
                changeSideState = true;
            }
            else
            {
                changeSideState = false;
            }
        }
    }
    private void Update()
    {
        if (activeState)
        {
            flyTime += Time.deltaTime;
            // Player bullets freeze while gc.enemyTimePauseState is set. Enemy bullets freeze
            // while gc.selfTimePauseState is set, and also under gc.enemyTimePauseState when the
            // owner is not a boss. flyTime and the fade timer keep counting while frozen.
            bool selfPauseState = isSelf&& gc.enemyTimePauseState;
            bool enemyPauseState = !isSelf && gc.selfTimePauseState;
            bool enemyBossPauseState = false;
            if(!isSelf&&father&&gc.enemyTimePauseState&& !father.GetComponent<enemyControl>().isBoss)
            {
                enemyBossPauseState = true;
            }
            //没被暂停
            if (!selfPauseState&&!enemyPauseState&&!enemyBossPauseState)
            {
                if (canTrack&&trackTarget.fightState&&gc.fightState)
                {
                    // The heading comes from the vector from target to bullet, converted to
                    // degrees plus 90. For a bullet at (0, -10) and a target at (0, 0), Atan2(-10,
                    // 0) is -90°, so angle becomes 0, which the movement below turns into straight
                    // up.
                    angle = ((Mathf.Atan2(transform.position.y - trackTarget.transform.position.y, transform.position.x - trackTarget.transform.position.x) / Mathf.PI) * 180.0f) + 90.0f;
                    transform.eulerAngles = new Vector3(0, 0, angle);
                }
                else if(changeSideState&&flyTime<1&&father&&father.GetComponent<enemyControl>()&& Random.Range(0, 100) <= father.GetComponent<enemyControl>().bulletChangeSideRatio)
                {
                    changeSideState = false;
                    // The heading is mirrored and jittered by an int from -20 to 19 degrees.
                    angle = -angle+Random.Range(-20,20);
                }
                // The speed is flySpeed scaled by Screen.width / 720; the product is already a
                // float, so the division does not truncate. With flySpeed 300 on a 1080-wide
                // screen, the bullet moves 450 units per second. Angle 0 moves along +y, and angle
                // 90 moves along -x.
                transform.position = new Vector2(transform.position.x + Time.deltaTime * flySpeed * Screen.width / 720 * Mathf.Sin(-angle / 180 * Mathf.PI), transform.position.y + Time.deltaTime * flySpeed * Screen.width / 720 * Mathf.Cos(-angle / 180 * Mathf.PI));
            }       
            //子弹离开后要隐藏
            if(father && father.GetComponent<enemyControl>()&& father.GetComponent<enemyControl>().bulletHideTime >0)
            {
                if(hideTimeSch > father.GetComponent<enemyControl>().bulletHideTime)
                {
                    GetComponent<Image>().DOFade(0, 0.5f);
                }
                else
                {
                    hideTimeSch += Time.deltaTime;
                }
            }
        }    
    }
    void OnTriggerEnter2D(Collider2D other)
    {
        //非暂停状态中碰到的才是真碰到了
        if (activeState&& gc.fightState)
        {
            //自己的子弹
            if (isSelf)
            {
                //碰到敌人。扣除敌人的血量
                if (other.tag == "enemy"&&other.GetComponent<enemyControl>().fightState &&!other.GetComponent<enemyControl>().hideState && !other.GetComponent<enemyControl>().wudiState)
                {   
                   
                    //击打敌人
                    if (!canCross)
                    {
                        GetComponent<Image>().color = new Color(1, 1, 1,0);
                        transform.Find("hit").gameObject.SetActive(true);
                        //回收子弹
                        recycle(0.2f);
                    }
                    other.GetComponent<enemyControl>().changeBlood(0, attack);
                    if (hpMaxDamage > 0)
                    {
                        // hpMaxDamage is a fraction of the target's maximum, applied as a second
                        // hit: 0.05 against bloodMax 1000 adds 50.
                        other.GetComponent<enemyControl>().changeBlood(0, (int)(other.GetComponent<enemyControl>().bloodMax* hpMaxDamage));
                    }
                    if (dizzyTime > 0)
                    {
                        other.GetComponent<enemyControl>().dizzyState = true;
                        // The coroutine runs on gc, so it keeps going after this bullet is
                        // recycled and its component destroyed. It clears dizzyState only if the
                        // fight and the enemy are still active.
                        IEnumerator DizzyCoroutine()
                        {
                            yield return new WaitForSeconds(dizzyTime);
                            if (gc.fightState && other.GetComponent<enemyControl>().fightState)
                            {
                                other.GetComponent<enemyControl>().dizzyState = false;
                            }
                        }
                        gc.StartCoroutine(DizzyCoroutine());
                    }
                    if(attackAddPiu > 0)
                    {
                        // The mana gain is a fraction of manaMax: 0.1 with manaMax 200 adds 20.
                        gc.changeMana(1,(int)(attackAddPiu * gc.manaMax));
                        gc.tools.playAudio("energy",false,gc.sc.sfxVolume);
                    }
                }
                //碰到子弹拦截块
                if (other.tag == "enemyBlock")
                {
                    //防御
                    //击打敌人
                    if (!canCross)
                    {
                        GetComponent<Image>().color = new Color(1, 1, 1, 0);
                        transform.Find("hit").gameObject.SetActive(true);
                        //回收子弹
                        recycle(0.2f);
                    }
                    other.GetComponent<block>().changeBlood(attack);
                }
                // A reflecting surface converts the bullet to the enemy side: it flips the heading
                // 180 degrees and drops homing. Later collisions then go through the enemy branch,
                // with father unchanged.
                if (other.tag == "shinlatensei")
                {
                    isSelf = false;
                    tag = "enemyBullet";
                    angle = angle + 180;
                    canTrack = false;
                }
            }
            //别人的子弹
            else
            {
                //别人的子弹碰到自己
                if (other.tag == "self"&& !gc.selfHideState)
                {
                    //击打敌人
                    if (!canCross)
                    {
                        GetComponent<Image>().color = new Color(1, 1, 1, 0);
                        transform.Find("hit").gameObject.SetActive(true);
                        //回收子弹
                        recycle(0.2f);
                    }
                    gc.changeBlood(0,attack,father);
                    if (hpMaxDamage > 0)
                    {
                        gc.changeBlood(0, (int)(gc.planeBloodMax * hpMaxDamage),null);
                    }
                    // A bullet that hits an already dizzy player does not extend or restart the
                    // existing dizzy time.
                    if(dizzyTime > 0&&!gc.dizzyState)
                    {
                        gc.dizzyState = true;
                        gc.showDialog("iAmDizzy");
                        IEnumerator DizzyCoroutineSelf()
                        {
                            yield return new WaitForSeconds(dizzyTime);
                            if (gc.fightState)
                            {
                                gc.dizzyState = false;
                            }
                        }
                        gc.StartCoroutine(DizzyCoroutineSelf());
                    }
                }
                //碰到拦截块
                if (other.tag == "selfBlock")
                {
                    //击打敌人
                    if (!canCross)
                    {
                        GetComponent<Image>().color = new Color(1, 1, 1, 0);
                        transform.Find("hit").gameObject.SetActive(true);
                        //回收子弹
                        recycle(0.2f);
                    }
                    other.GetComponent<block>().changeBlood(attack);
                }
                //碰到大招护盾备用条
                if (other.tag == "selfProtect")
                {
                    //击打敌人
                    if (!canCross)
                    {
                        GetComponent<Image>().color = new Color(1, 1, 1, 0);
                        transform.Find("hit").gameObject.SetActive(true);
                        //回收子弹
                        recycle(0.2f);
                    }
                    // Each hit on this tag calls gc.changeProtect(0, 1), a fixed amount
                    // independent of attack.
                    gc.changeProtect(0, 1);
                }
            }
            // Walls recycle the bullet immediately on both sides, including crossing bullets.
            if (other.tag == "wall")
            {
                recycle(0f);
            }
        }
    }
    //回收自己
    public void recycle(float time)
    {
        //回收协程
        IEnumerator RecycleMyself(float time)
        {
            yield return new WaitForSeconds(time);
            // The bullet is returned to the pool under the key it was initialised with.
            tools.recycleABullet(key, this);
            Destroy(this);
        }
        //激活状态回收才执行
        if (activeState)
        {
            recycleCoroutine = StartCoroutine(RecycleMyself(time));
            activeState = false;
            
        }
    }
}
