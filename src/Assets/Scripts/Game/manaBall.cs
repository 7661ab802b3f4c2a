/*
 * A pickup that spins in place, homes toward the first boss in gc.enemyBossNow whose
 * suckManaHealth is above zero, and is handed back through gc.tools.recycleAManaBall when it
 * touches the player, a qualifying boss or a wall. initManaBall must run before Update, because
 * Update reads gc. Touching the "self" collider adds num mana; touching the tracked boss heals it.
 */
using UnityEngine;
using DG.Tweening;
using LitJson;
using UnityEngine.UI;

public class manaBall : MonoBehaviour {
    [HideInInspector]
    public int num;
    public gameControl gc;
    public int index;
    bool canTouchEnemy;
    int bossIndex;
    
    public void initManaBall(int n, gameControl g, int In) {
        this.num = n;
        this.gc = g;
        this.index = In;
        // Clears tweens left from an earlier init, so a reused ball does not stack a second
        // endless rotation loop.
        transform.DOKill();
        // 自旋
        transform.DORotate(new Vector3(0, 180, 0), 1, RotateMode.Fast).SetLoops(-1,LoopType.Restart);
    }

    private void Update() {
        //跟踪敌人
        for (int i = 0;i<gc.enemyBossNow.Count;i++) {
            if (gc.enemyBossNow[i].suckManaHealth > 0) {
                canTouchEnemy = true;
                bossIndex = i;
                float speed = 200;
                // The aim point is 100 units above the boss's position, not its centre.
                float theta = Mathf.Atan2(gc.enemyBossNow[i].transform.position.y + 100 - transform.position.y, gc.enemyBossNow[i].transform.position.x - transform.position.x);
                // Speed is scaled by Screen.width / 720, so 200 units/s at a 720-wide screen
                // becomes 400 units/s at 1440.
                transform.position = new Vector2(transform.position.x + Time.deltaTime * speed * Screen.width / 720 * Mathf.Cos(theta),
                transform.position.y + Time.deltaTime * speed * Screen.width / 720 * Mathf.Sin(theta));
                return;
            }
            else {
                canTouchEnemy = false;
            }
        }

    }

    private void OnTriggerEnter2D(Collider2D other) {
        if(gc.fightState)
        {
            if (other.tag == "self")
            {
                gc.changeMana(1, num);
                gc.tools.playAudio("energy", false, gc.sc.sfxVolume);
                gc.tools.recycleAManaBall(this);
            }
            else if (canTouchEnemy && other.tag == "enemy" && other.GetComponent<enemyControl>().fightState &&
                     other.GetComponent<enemyControl>().isBoss) {
                // The amount is the tracked boss's suckManaHealth times this enemy's bloodMax,
                // e.g. 0.05 × 2000 = 100.
                other.GetComponent<enemyControl>().changeBlood(1, (int)(gc.enemyBossNow[bossIndex].suckManaHealth * other.GetComponent<enemyControl>().bloodMax));
                gc.tools.recycleAManaBall(this);
            }

            if (other.tag == "wall")
            {
                gc.tools.recycleAManaBall(this);
            }
        }
    }
}
