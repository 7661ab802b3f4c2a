/*
 * Beam projectile. initLongBullet tags it as the player's or the enemy's, Update stretches its
 * rect and capsule collider each frame, and OnTriggerEnter2D deals attack damage to the side it
 * hits. After time seconds the collider turns off and the image fades over 0.5 seconds, and the
 * object is destroyed at time + 0.5.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class longBullet : MonoBehaviour
{
    public bool isSelf;
    public int attack;
    public Tools tools;
    /// <summary>
    /// Stays false until initLongBullet runs, so growth and hits are ignored before setup.
    /// </summary>
    public bool activeState;
    public gameControl gc;
    public GameObject father;
    public void initLongBullet(bool IS, gameControl GC, int At, float time, GameObject fa)
    {
        isSelf = IS;
        attack = At;
        gc = GC;
        tools = gc.tools;
        if (isSelf)
            tag = "selfBullet";
        else
        {
            tag = "enemyBullet";
            // Enemy beams are turned 180 degrees so they grow the other way.
            transform.eulerAngles = new Vector3(0, 0, 180);
        }
        StartCoroutine(MyDestroy());
        IEnumerator MyDestroy()
        {
            yield return new WaitForSeconds(time);
            transform.GetComponent<CapsuleCollider2D>().enabled = false;
            transform.GetComponent<Image>().DOFade(0, 0.5f);
        }
        Destroy(gameObject, time + 0.5f);
        activeState = true;
        this.father = fa;
    }

    // Update is called once per frame
    void Update()
    {
        if (activeState)
        {
            // && binds tighter than ||: player beams freeze while gc.enemyTimePauseState is set,
            // and enemy beams while gc.selfTimePauseState is set.
            if (isSelf && !gc.enemyTimePauseState || !isSelf && !gc.selfTimePauseState)
            {
                // Height grows by 1280 * 5 = 6400 units per second for the rect and the collider,
                // while the offset moves half as fast so the collider's lower end stays put in
                // local space; at 60 fps that is about 107 units a frame, with the offset about
                // 53.
                GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, GetComponent<RectTransform>().sizeDelta.y + 1280 * Time.deltaTime * 5);
                GetComponent<CapsuleCollider2D>().size = new Vector2(GetComponent<CapsuleCollider2D>().size.x, GetComponent<CapsuleCollider2D>().size.y + 1280 * Time.deltaTime * 5);
                GetComponent<CapsuleCollider2D>().offset = new Vector2(GetComponent<CapsuleCollider2D>().offset.x, GetComponent<CapsuleCollider2D>().offset.y + 1280 * Time.deltaTime * 2.5f);
            }
        }
    }


    private void OnTriggerEnter2D(Collider2D other)
    {
        // Damage is dealt once per collider entering, not per frame of overlap.
        if (activeState && gc.fightState)
        {
            if (isSelf)
            {
                // Enemies that are out of fight, in wudiState or hidden take no damage.
                if (other.tag == "enemy" && other.GetComponent<enemyControl>().fightState && !other.GetComponent<enemyControl>().wudiState && !other.GetComponent<enemyControl>().hideState)
                {
                    other.GetComponent<enemyControl>().changeBlood(0, attack);
                }
            }
            else
            {
                if (other.tag == "self")
                {
                    // The player is skipped while gc.selfHideState is set; father goes along to
                    // gc.changeBlood.
                    if (!gc.selfHideState)
                        gc.changeBlood(0, attack, father);
                }
            }
        }
    }
}
