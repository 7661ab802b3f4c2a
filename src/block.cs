/*
 * A destructible barrier. initBlock sets its side, fills blood to the given maximum and activates
 * it. It also tags the block selfBlock or enemyBlock, the tags that bullets and area damage check.
 * changeBlood subtracts damage with a floor of zero, shrinks the bar, and deactivates the block
 * when blood reaches zero.
 */
using UnityEngine;

public class block : MonoBehaviour
{
    [HideInInspector]
    public bool isSelf;
    [HideInInspector]
    public int blood;
    [HideInInspector]
    public int bloodMax;
    [HideInInspector]
    public bool activeState = false;
    [HideInInspector]
    public Tools tools;
    [HideInInspector]
    public gameControl gc;
    public GameObject bloodBar;
    //初始化
    public void initBlock(bool iS, int b,gameControl g)
    {
        isSelf = iS;
        blood = bloodMax = b;
        gc = g;
        tools = gc.tools;
        if (isSelf)
        {
            tag = "selfBlock";
        }
        else
        {
            tag = "enemyBlock";
        }
        activeState = true;
        gameObject.SetActive(true);
    }
    void Update()
    {
        
    }
    //改变血量
    public void changeBlood(int n)
    {  
        // Damage equal to or above the remaining blood sets blood to exactly 0, so the check below
        // can test for zero.
        if(blood>n)
        {
            blood -= n;
        }
        else
        {
            blood = 0;
        }
        // The bar's x scale is the remaining fraction; for example, blood 30 of 120 gives a scale
        // of 0.25.
        bloodBar.transform.localScale = new Vector3((float)blood / bloodMax, 1, 1);
        if (blood == 0)
        {
            activeState = false;
            gameObject.SetActive(false);
        }
    }
}
