/*
 * Drives one head slot in the UI. initHead fills the slot from gc.tools.huaiConfig and shows its
 * stars, face, cap, lock and side points. For plane and rest slots, changeThisSide records the
 * chosen side points in gc.planeSide or gc.restSide at this slot's index. The pointer handlers
 * turn a held press into the info panel (Update counts pointerDownSch down into showHuaiMessage),
 * a drag into a swap with another slot or a sale on the garbage node, and a tap into the side
 * chooser or the sale and copy modes set on gc. Head objects stay in their slots and only get new
 * values through initHead. After changes the code calls gc.renewPRData and gc.checkYoke so shared
 * data and yoke bonuses follow.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class headControl : MonoBehaviour, IDragHandler, IPointerDownHandler, IPointerUpHandler
{
    public gameControl gc;
    public Image kuang;
    /// <summary>
    /// Six side-point markers around the head; changeThisSide lights those whose indices are listed
    /// in the slot's side array, so stored indices must be 0 to 5.
    /// </summary>
    public GameObject[] sidePoint = new GameObject[6];
    /// <summary>
    /// id -1 is an empty slot and -2 the plus button; type also takes 4 for the info panel preview
    /// and 5, which gets a shorter hold and no snap-back; index is the slot position in gc's
    /// arrays.
    /// </summary>
    public int id, level, color, type, index, lockNum;
    public GameObject star1, star2, star3;
    public Image face;
    public GameObject cap, cannonNode;
    /// <summary>
    /// Seconds left before a held press opens the info panel; zero means no press is pending.
    /// </summary>
    public float pointerDownSch;
    public GameObject lockNode;
    public TextMeshProUGUI lockText;
    private bool isDrag;
    /// <summary>
    /// offsetPos keeps the grab point so the head does not jump to the pointer; oldPos is where the
    /// head sat at press time and where it returns on release.
    /// </summary>
    private Vector2 offsetPos, oldPos;
    /// <summary>
    /// For plane and rest this is gc's own array, not a copy; for the shop a fresh array pairs each
    /// gc.shopHuai entry with level 1.
    /// </summary>
    public int[][] group;

    // Update is called once per frame
    void Update()
    {
        // Long press countdown runs while held; OnDrag and OnPointerUp set it to zero to cancel.
        if (pointerDownSch > 0)
        {
            pointerDownSch -= Time.deltaTime;
            // With Time.timeScale at 0, deltaTime is 0 and the countdown would stall, so a paused
            // game opens the panel on the first frame and keeps reopening it each frame until
            // release, since pointerDownSch stays positive.
            if (pointerDownSch <= 0 || Time.timeScale == 0)
            {
                // left is true when the head is left of screen center and top when it is at or
                // above center (screen y grows upward), so the panel opens toward the middle of
                // the screen.
                showHuaiMessage(id, level, transform.position.x - Screen.width / 2 < 0, transform.position.y - Screen.height / 2 >= 0, transform.position);

            }
        }
    }
    //初始化头
    //type:0:出击 1:待命 2:商城
    public void initHead(int Id, int Ty, int Le, int In, gameControl Gc, int[] spp = null, int Ln = 0)
    {
        gc = Gc;
        id = Id;
        type = Ty;
        level = Le;
        // Negative ids have no config row, so they are kept away from huaiConfig here and in the
        // branches below.
        if (id != -1 && id != -2)
            color = gc.tools.huaiConfig[id].color;
        index = In;
        lockNum = Ln;
        // Types 4 and 5 leave group as it was.
        switch (type)
        {
            case 0:
                group = gc.planeHuai;
                break;
            case 1:
                group = gc.restHuai;
                break;
            // Example: shopHuai {3, 7, ...} becomes {{3, 1}, {7, 1}, ...}.
            case 2:
                group = new int[5][];
                for (int i = 0; i < 5; i++)
                    group[i] = new int[] { gc.shopHuai[i], 1 };
                break;
        }
        // The cannon marker shows only on an empty plane slot.
        if (id == -1)
        {
            star1.SetActive(false);
            star2.SetActive(false);
            star3.SetActive(false);
            face.gameObject.SetActive(false);
            cap.SetActive(false);
            if (type == 0)
                cannonNode.SetActive(true);
            else
                cannonNode.SetActive(false);
        }
        else if (id == -2)//点击加号按钮
        {
            star1.SetActive(false);
            star2.SetActive(false);
            star3.SetActive(false);
            face.gameObject.SetActive(false);
            cap.SetActive(false);
            cannonNode.SetActive(false);
        }
        else
        {
            cannonNode.SetActive(false);
            // Stars are centered 30 units apart: level 2 puts them at -15 and 15, level 3 at -30,
            // 0 and 30; other levels leave the stars as they were.
            switch (level)
            {
                case 1:
                    star1.SetActive(true);
                    star2.SetActive(false);
                    star3.SetActive(false);
                    star1.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -50);
                    break;
                case 2:
                    star1.SetActive(true);
                    star2.SetActive(true);
                    star3.SetActive(false);
                    star1.GetComponent<RectTransform>().anchoredPosition = new Vector2(-15, -50);
                    star2.GetComponent<RectTransform>().anchoredPosition = new Vector2(15, -50);
                    break;
                case 3:
                    star1.SetActive(true);
                    star2.SetActive(true);
                    star3.SetActive(true);
                    star1.GetComponent<RectTransform>().anchoredPosition = new Vector2(-30, -50);
                    star2.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -50);
                    star3.GetComponent<RectTransform>().anchoredPosition = new Vector2(30, -50);
                    break;
            }
            // quality picks one tint for all three stars, hidden ones included, so a later level
            // change needs no recolor.
            switch (gc.tools.huaiConfig[id].quality)
            {
                case 0:
                    star1.GetComponent<Image>().color = new Color(255, 255, 255);
                    star2.GetComponent<Image>().color = new Color(255, 255, 255);
                    star3.GetComponent<Image>().color = new Color(255, 255, 255);
                    break;
                case 1:
                    star1.GetComponent<Image>().color = new Color(33 / 255.0f, 205 / 255.0f, 0 / 255.0f);
                    star2.GetComponent<Image>().color = new Color(33 / 255.0f, 205 / 255.0f, 0 / 255.0f);
                    star3.GetComponent<Image>().color = new Color(33 / 255.0f, 205 / 255.0f, 0 / 255.0f);
                    break;
                case 2:
                    star1.GetComponent<Image>().color = new Color(59 / 255.0f, 50 / 255.0f, 255 / 255.0f);
                    star2.GetComponent<Image>().color = new Color(59 / 255.0f, 50 / 255.0f, 255 / 255.0f);
                    star3.GetComponent<Image>().color = new Color(59 / 255.0f, 50 / 255.0f, 255 / 255.0f);
                    break;
                case 3:
                    star1.GetComponent<Image>().color = new Color(203 / 255.0f, 0 / 255.0f, 174 / 255.0f);
                    star2.GetComponent<Image>().color = new Color(203 / 255.0f, 0 / 255.0f, 174 / 255.0f);
                    star3.GetComponent<Image>().color = new Color(203 / 255.0f, 0 / 255.0f, 174 / 255.0f);
                    break;
                case 4:
                    star1.GetComponent<Image>().color = new Color(255 / 255.0f, 156 / 255.0f, 0 / 255.0f);
                    star2.GetComponent<Image>().color = new Color(255 / 255.0f, 156 / 255.0f, 0 / 255.0f);
                    star3.GetComponent<Image>().color = new Color(255 / 255.0f, 156 / 255.0f, 0 / 255.0f);
                    break;
                case 5:
                    star1.GetComponent<Image>().color = new Color(255 / 255.0f, 0 / 255.0f, 0 / 255.0f);
                    star2.GetComponent<Image>().color = new Color(255 / 255.0f, 0 / 255.0f, 0 / 255.0f);
                    star3.GetComponent<Image>().color = new Color(255 / 255.0f, 0 / 255.0f, 0 / 255.0f);
                    break;
            }
            // The face sprite is looked up by the face number as a string, and the cap takes the
            // color for this head's color id.
            face.gameObject.SetActive(true);
            face.sprite = gc.tools.faceImage.GetSprite(gc.tools.huaiConfig[id].face.ToString());
            cap.SetActive(true);
            cap.GetComponent<Image>().color = gc.tools.getColor(gc.tools.huaiConfig[id].color);
        }
        // A non-zero lockNum shows the lock, with its number put into the lockTips text through
        // "{0}".
        if (lockNum != 0)
        {
            lockNode.SetActive(true);
            lockText.text = gc.tools.getLocalString("lockTips", zhuanyiKey: new string[] { "{0}" }, zhuanyiText: new string[] { lockNum.ToString() });
        }
        else
            lockNode.SetActive(false);

        // Without given sides, the default layout from changeThisSide's reset branch applies.
        if (spp == null)
            changeThisSide(null, true);
        else
            changeThisSide(spp);
    }
    //改变槽子
    public void changeThisSide(int[] cSide = null, bool reset = false)
    {
        // Only plane and rest slots store sides in gc; other types just show the default points.
        int[][] huaiSide = null;
        // All points are hidden first so only the new set stays lit.
        for (int i = 0; i < 6; i++)
            sidePoint[i].SetActive(false);
        if (type == 0 || type == 1)
        {
            if (type == 0)
                huaiSide = gc.planeSide;
            else
                huaiSide = gc.restSide;
            // Empty, plus or no-attach heads set their entry to null, which the swap in
            // OnPointerUp passes on as no sides.
            if (id == -1 || id == -2 || gc.tools.huaiConfig[id].attachNum == 0)
            {
                huaiSide[index] = null;
                return;
            }
            // Default sides: one attach point uses point 5, two use points 4 and 5.
            if (reset)
            {
                switch (gc.tools.huaiConfig[id].attachNum)
                {
                    case 1:
                        huaiSide[index] = new int[] { 5 };
                        break;
                    case 2:
                        huaiSide[index] = new int[] { 4, 5 };
                        break;
                }
            }
            else
                huaiSide[index] = cSide;
            // The array is stored as given, so the swap in OnPointerUp hands over copies rather
            // than gc's own entries.
            for (int i = 0; i < huaiSide[index].Length; i++)
                sidePoint[huaiSide[index][i]].SetActive(true);
        }
        else
        {
            // Shop and preview heads never write to gc; empty ones show no points.
            if (id == -1 || id == -2)
            {
                return;
            }
            switch (gc.tools.huaiConfig[id].attachNum)
            {
                case 1:
                    for (int i = 0; i < 6; i++)
                        if (i == 5)
                            sidePoint[i].SetActive(true);
                        else
                            sidePoint[i].SetActive(false);
                    break;
                case 2:
                    for (int i = 0; i < 6; i++)
                        if (i == 4 || i == 5)
                            sidePoint[i].SetActive(true);
                        else
                            sidePoint[i].SetActive(false);
                    break;
            }
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Only real heads in plane or rest slots drag, and only while gc.businessState is set and
        // no wing color, sale or copy mode is on.
        if (type != 2 && id != -1 && id != -2 && type != 4 && type != 5 && gc.businessState && !gc.changeWingColorState && !gc.saleOriState && !gc.copyState)
        {
            // The threshold scales with screen width against a 720 base in integer math: 720 wide
            // gives 40 pixels and 1080 wide gives 43200 / 720 = 60. It is measured from the head's
            // press-time position, not from where the pointer went down.
            if (Vector2.Distance(eventData.position, oldPos) > 40 * Screen.width / 720)
            {
                isDrag = true;
                // Subtracting offsetPos keeps the grab point under the pointer.
                transform.position = eventData.position - offsetPos;
                gc.tools.cantOut(transform);
                gc.garbageNode.SetActive(true);
                // Shows the drop-to-garbage value quality + 1 + (level - 1) * 2; quality 2 at
                // level 3 gives 2 + 1 + 4 = 7, the same amount OnPointerUp pays.
                gc.garbageText.text = "+" + (gc.tools.huaiConfig[id].quality + 1 + (level - 1) * 2);
                gc.huaiMessageNode.gameObject.SetActive(false);
                // Dragging cancels the pending long press.
                pointerDownSch = 0;
            }
        }
    }
    public void OnPointerDown(PointerEventData eventData)
    {
        // Moving the parent and the head last in sibling order draws the pressed head above other
        // slots.
        transform.parent.gameObject.transform.SetAsLastSibling();
        gameObject.transform.SetAsLastSibling();
        offsetPos = eventData.position - (Vector2)transform.position;
        oldPos = transform.position;
        // Type 5 opens its panel after 0.01 seconds, almost at once; other real heads need a 0.2
        // second hold, and empty or plus slots never open it.
        if (type == 5)
        {
            pointerDownSch = 0.01f;
            return;
        }
        if (id != -1 && id != -2)
            pointerDownSch = 0.2f;
    }
    public void OnPointerUp(PointerEventData eventData)
    {
        //交换头
        void next(GameObject lookNode, bool plane, int ind)
        {
            if (gc.tools.isInArea(transform, lookNode))
            {
                headControl another = null;
                int[][] anotherSide = null;
                int anotherIndex = 0;
                if (plane)
                {
                    another = gc.planeHuaiNode[ind].GetComponent<headControl>();
                    anotherIndex = gc.planeHuaiNode[ind].GetComponent<headControl>().index;
                    anotherSide = gc.planeSide;
                }
                else
                {
                    another = gc.restNode[ind].GetComponent<headControl>();
                    anotherIndex = gc.restNode[ind].GetComponent<headControl>().index;
                    anotherSide = gc.restSide;
                }

                // t1 holds the other head's values with this head's index and t2 this head's
                // values with the other's index; each head keeps its own type in the calls below.
                int[] t1 = new int[] { another.id, another.type, another.level, index };
                int[] t2 = new int[] { id, type, level, another.index };
                int[] asn = null;
                // Sides are copied so the two slots never share one array object after the swap,
                // since changeThisSide stores whatever array it is given.
                if (anotherSide[anotherIndex] != null)
                {
                    asn = new int[anotherSide[anotherIndex].Length];
                    for (int i = 0; i < asn.Length; i++)
                        asn[i] = anotherSide[anotherIndex][i];
                }
                // ns stays null for other types, so the other head then gets default sides.
                int[] ns = null;
                if (type == 0)
                {
                    if (gc.planeSide[index] != null)
                    {
                        ns = new int[gc.planeSide[index].Length];
                        for (int i = 0; i < ns.Length; i++)
                            ns[i] = gc.planeSide[index][i];
                    }
                }
                else if (type == 1)
                {
                    if (gc.restSide[index] != null)
                    {
                        ns = new int[gc.restSide[index].Length];
                        for (int i = 0; i < ns.Length; i++)
                            ns[i] = gc.restSide[index][i];
                    }
                }
                // A null copy makes initHead fall back to default sides, for example when a head
                // lands where an empty slot was.
                another.initHead(t2[0], t1[1], t2[2], t2[3], gc, ns);
                initHead(t1[0], t2[1], t1[2], t1[3], gc, asn);
            }
        };
        // The garbage target shown during the drag is hidden on any release.
        gc.garbageNode.SetActive(false);
        if (isDrag)
        {
            isDrag = false;
            // Checks all six plane targets and five rest targets while the head is still at its
            // drop position.
            for (int i = 0; i < 6; i++)
                next(gc.planeHuaiDierNode[i], true, i);
            for (int i = 0; i < 5; i++)
                next(gc.restDierNode[i], false, i);
            // Dropping on garbage empties the slot and pays the same price OnDrag displayed.
            if (gc.tools.isInArea(transform, gc.garbageNode))
            {
                int price = gc.tools.huaiConfig[id].quality + 1 + (level - 1) * 2;
                initHead(-1, type, -1, index, gc);
                gc.changeCoin(1, price);
            }
            // Shared data, yokes and shop matching are refreshed after any drag, even one that
            // changed nothing.
            gc.renewPRData();
            gc.checkYoke();
            gc.changeShopMatch();
        }
        else
        {
            // A tap in normal mode opens the side chooser; the panel check skips it when a long
            // press already showed the info panel, which is hidden only at the end of this method.
            if (!gc.changeWingColorState && !gc.copyState && !gc.saleOriState)
            {
                if (id != -1 && id != -2 && gc.tools.huaiConfig[id].attachNum != 0 && type != 2 && !gc.huaiMessageNode.gameObject.activeInHierarchy && type != 4 && type != 5)
                    chooseSide(gc.tools.huaiConfig[id].attachNum);
            }
            else
            {
                if (!gc.changeWingColorState && !gc.copyState)
                {
                    // The sale-mode price triples per level: (quality + 1) * 3^(level - 1), so
                    // quality 1 at level 3 gives 2 * 9 = 18.
                    if (gc.saleOriState)
                    {
                        if (id != -1 && id != -2)
                        {
                            int price = ((gc.tools.huaiConfig[id].quality + 1) * (int)Mathf.Pow(3, level - 1));
                            // The sale happens only in the yes callback; the renewPRData and
                            // checkYoke calls after this branch run at once, before any answer.
                            gc.tools.setADialog(gc.tools.getLocalString("saleOri", zhuanyiKey: new string[] { "{0}" }, zhuanyiText: new string[] { price.ToString() }), gc.tools.getLocalString("yes"), gc.tools.getLocalString("no"), () =>
                            {
                                //出售头
                                initHead(-1, type, -1, index, gc);
                                gc.renewPRData();
                                gc.checkYoke();
                                gc.changeCoin(1, price);
                                gc.closeOriSale();
                                gc.changeTicket(0, 4);
                            }, () =>
                            {
                                //取消
                            });
                        }
                    }
                }
                else
                {
                    // Copy mode puts a level 1 copy of this head's id in the first rest slot whose
                    // gc.restHuai id is -1, then leaves copy mode.
                    if (!gc.changeWingColorState && gc.copyState && !gc.saleOriState)
                    {
                        if (id != -1 && id != -2)
                        {
                            bool hava = false;
                            //找出空位
                            for (int i = 0; i < 5; i++)
                            {
                                if (gc.restHuai[i][0] == -1)
                                {
                                    hava = true;
                                    gc.restNode[i].GetComponent<headControl>().initHead(id, 1, 1, i, gc);
                                    gc.renewPRData();
                                    gc.combineHuai(id, 1);
                                    gc.closeCopy();
                                    gc.changeTicket(0, 5);
                                    break;
                                }
                            }
                            // With all five rest slots full, only the noEmpty tip shows and
                            // closeCopy is not called.
                            if (!hava)
                            {
                                gc.tools.showSmallTips("noEmpty");
                            }
                        }
                    }
                }
                gc.renewPRData();
                gc.checkYoke();
            }
        }
        // Every release hides the info panel and cancels the long press.
        gc.huaiMessageNode.gameObject.SetActive(false);
        pointerDownSch = 0;
        // Heads go back to their press position, so a swap or sale changes content rather than
        // layout; type 5 stays where it is.
        if (type != 5)
            transform.position = oldPos;
    }
    /// <summary>
    /// Buttons are grouped in rows of six (row = i / 6). With one attach point only row 1 shows,
    /// and button i lights point i - 6. With two, row 0 pairs t with t + 1, row 1 with t + 2 and
    /// row 2 with t + 3, wrapping past 5.
    /// </summary>
    public void chooseSide(int attachNum)
    {
        gc.chooseSideNode.SetActive(true);
        // Listeners are cleared before adding so repeated opens do not stack handlers; clicking
        // the backdrop just closes it.
        gc.chooseSideNode.GetComponent<Button>().onClick.RemoveAllListeners();
        gc.chooseSideNode.GetComponent<Button>().onClick.AddListener(delegate ()
        {
            gc.tools.playAudio("click", false, gc.sc.sfxVolume);
            gc.chooseSideNode.SetActive(false);
        });
        for (int i = 0; i < gc.chooseSideButton.Length; i++)
        {
            if (attachNum == 1 && (i / 6 == 0 || i / 6 == 2))
            {
                gc.chooseSideButton[i].SetActive(false);
            }
            else
                gc.chooseSideButton[i].SetActive(true);
            // Each preview starts with all six points off.
            for (int j = 0; j < 6; j++)
                gc.chooseSideButton[i].transform.Find("sidepoint" + j).gameObject.SetActive(false);
            if (attachNum == 1)
            {
                if (i / 6 == 1)
                    gc.chooseSideButton[i].transform.Find("sidepoint" + (i - 6)).gameObject.SetActive(true);
            }
            else
            {
                switch (i / 6)
                {
                    case 0:
                        {
                            gc.chooseSideButton[i].transform.Find("sidepoint" + i).gameObject.SetActive(true);
                            // Wraps around the six points: i = 5 pairs with 0.
                            gc.chooseSideButton[i].transform.Find("sidepoint" + (i + 1 >= 6 ? (i - 5) : (i + 1))).gameObject.SetActive(true);
                        }
                        break;
                    case 1:
                        {
                            int t = i - 6;
                            gc.chooseSideButton[i].transform.Find("sidepoint" + t).gameObject.SetActive(true);
                            // t = 4 pairs with 0 and t = 2 with 4.
                            gc.chooseSideButton[i].transform.Find("sidepoint" + (t + 2 >= 6 ? (t - 4) : (t + 2))).gameObject.SetActive(true);
                        }
                        break;
                    case 2:
                        {
                            int t = i - 12;
                            gc.chooseSideButton[i].transform.Find("sidepoint" + t).gameObject.SetActive(true);
                            // Opposite points: t = 1 pairs with 4 and t = 4 with 1.
                            gc.chooseSideButton[i].transform.Find("sidepoint" + (t + 3 >= 6 ? (t - 3) : (t + 3))).gameObject.SetActive(true);
                        }
                        break;
                }
            }
            gc.chooseSideButton[i].GetComponent<Button>().onClick.RemoveAllListeners();
            // A copy of i, so each listener uses its own button rather than the loop's final
            // value.
            int ind = i;
            gc.chooseSideButton[i].GetComponent<Button>().onClick.AddListener(delegate ()
            {
                gc.tools.playAudio("click", false, gc.sc.sfxVolume);
                if (attachNum == 1)
                {
                    changeThisSide(new int[] { ind - 6 });
                    for (int j = 0; j < 6; j++)
                        sidePoint[j].SetActive(false);
                    sidePoint[ind - 6].SetActive(true);
                }
                else
                {
                    switch (ind / 6)
                    {
                        case 0:
                            {
                                // The pairs built here match the previews drawn above for the same
                                // button.
                                changeThisSide(new int[] { ind, ind + 1 >= 6 ? (ind - 5) : (ind + 1) });
                            }
                            break;
                        case 1:
                            {
                                ind = ind - 6;
                                changeThisSide(new int[] { ind, ind + 2 >= 6 ? (ind - 4) : (ind + 2) });
                            }
                            break;
                        case 2:
                            {
                                ind = ind - 12;
                                changeThisSide(new int[] { ind, ind + 3 >= 6 ? (ind - 3) : (ind + 3) });
                            }
                            break;
                    }
                }
                // After a choice the chooser closes and gc.renewHuaiEffect runs.
                gc.chooseSideNode.SetActive(false);
                gc.renewHuaiEffect();
            });
        }
    }
    //显示机翼信息
    public void showHuaiMessage(int id, int level, bool left, bool top, Vector2 pos)
    {
        gc.huaiMessageNode.gameObject.SetActive(true);
        // The panel is offset by half its width and height so it sits beside the head on the
        // screen-center side; a head at x = 100 with a 400 wide panel gives x = 300 when left.
        float x = 0, y = 0;
        if (left)
            x = pos.x + gc.huaiMessageNode.GetComponent<RectTransform>().rect.width / 2;
        else
            x = pos.x - gc.huaiMessageNode.GetComponent<RectTransform>().rect.width / 2;
        if (top)
            y = pos.y - gc.huaiMessageNode.GetComponent<RectTransform>().rect.height / 2;
        else
            y = pos.y + gc.huaiMessageNode.GetComponent<RectTransform>().rect.height / 2;
        gc.huaiMessageNode.position = new Vector2(x, y);
        gc.huaiMessageNode.Find("name").GetComponent<TextMeshProUGUI>().text = Tools.tools.getLocalString(gc.tools.huaiConfig[id].huaiName);
        gc.huaiMessageNode.Find("color").GetComponent<TextMeshProUGUI>().text = Tools.tools.getLocalString("color" + gc.tools.huaiConfig[id].color);
        gc.huaiMessageNode.Find("face").GetComponent<TextMeshProUGUI>().text = Tools.tools.getLocalString("face" + gc.tools.huaiConfig[id].face);
        // The panel's own head is drawn as type 4, so it cannot be dragged or open the chooser,
        // and index -1 never reaches gc's arrays because type 4 takes the non-storing branch of
        // changeThisSide.
        gc.huaiMessageNode.Find("head").GetComponent<headControl>().initHead(id, 4, level, -1, gc);
        // ds wraps three per-level values with the current level bold and the other two grey,
        // joined by "/". Level 2 with 10, 20, 30 gives
        // <color=#9f9f9f>10</color>/<b>20</b>/<color=#9f9f9f>30</color>. Other levels leave ds
        // null, which concatenates as empty.
        string[] ds = new string[4];
        switch (level)
        {
            case 1:
                {
                    ds[0] = "<b>";
                    ds[1] = "</b>/<color=#9f9f9f>";
                    ds[2] = "</color>/<color=#9f9f9f>";
                    ds[3] = "</color>";
                }
                break;
            case 2:
                {
                    ds[0] = "<color=#9f9f9f>";
                    ds[1] = "</color>/<b>";
                    ds[2] = "</b>/<color=#9f9f9f>";
                    ds[3] = "</color>";
                }
                break;
            case 3:
                {
                    ds[0] = "<color=#9f9f9f>";
                    ds[1] = "</color>/<color=#9f9f9f>";
                    ds[2] = "</color>/<b>";
                    ds[3] = "</b>";
                }
                break;
        }
        // This uses the head's own type and index fields, not the parameters. Plane heads show
        // gc.fightPlane.getAttack for their slot. Others scale attackBase by 1 +
        // gc.sc.huaiHealthDamageRatio in game mode 0 and truncate, so 100 with ratio 0.25 shows
        // 125.
        if (type == 0)
            gc.huaiMessageNode.Find("atk").GetComponent<Text>().text = ds[0] + gc.fightPlane.getAttack(index, 0) + ds[1] + gc.fightPlane.getAttack(index, 1) + ds[2] + gc.fightPlane.getAttack(index, 2) + ds[3];
        else
            gc.huaiMessageNode.Find("atk").GetComponent<Text>().text = ds[0] + (int)(gc.tools.huaiConfig[id].attackBase[0] * (1 + (gc.gameMode == 0 ? gc.sc.huaiHealthDamageRatio : 0))) + ds[1] +
                (int)(gc.tools.huaiConfig[id].attackBase[1] * (1 + (gc.gameMode == 0 ? gc.sc.huaiHealthDamageRatio : 0))) + ds[2] +
                (int)(gc.tools.huaiConfig[id].attackBase[2] * (1 + (gc.gameMode == 0 ? gc.sc.huaiHealthDamageRatio : 0))) + ds[3];

        // effect[1] to effect[3] fill the description's {0} in the same per-level style; effect[0]
        // is not read here.
        gc.huaiMessageNode.Find("des").GetComponent<TextMeshProUGUI>().text = Tools.tools.getLocalString(gc.tools.huaiConfig[id].huaiDes, new string[] { "{0}" }, new string[] { (ds[0] + gc.tools.huaiConfig[id].effect[1] + ds[1] + gc.tools.huaiConfig[id].effect[2] + ds[2] + gc.tools.huaiConfig[id].effect[3] + ds[3]) });

        //羁绊描述
        string faceNum = Tools.tools.getYokeDes(gc.tools.huaiConfig[id].face, 0, true)[0], faceEffect = Tools.tools.getYokeDes(gc.tools.huaiConfig[id].face, 0, true)[1], faceCd = Tools.tools.getYokeDes(gc.tools.huaiConfig[id].face, 0, true)[2];
        // getYokeDes is indexed by the head's face and color ids and gives count and effect
        // strings, plus the cd string read above for face.
        string colorNum = Tools.tools.getYokeDes(gc.tools.huaiConfig[id].color, 0, true)[0], colorEffect = Tools.tools.getYokeDes(gc.tools.huaiConfig[id].color, 0, true)[1];

        // Both yoke texts read yokeConfig at the face or color id: the name in bold with the
        // count, then des filled with the effect and, for face, the cd.
        gc.huaiMessageNode.Find("faceDes").GetComponent<TextMeshProUGUI>().text = "<b>" + Tools.tools.getLocalString(gc.tools.yokeConfig[gc.tools.huaiConfig[id].face].name) + "(" + faceNum + ")</b>:" + Tools.tools.getLocalString(gc.tools.yokeConfig[gc.tools.huaiConfig[id].face].des, new string[] { "{0}", "{1}" }, new string[] { faceEffect, faceCd });
        gc.huaiMessageNode.Find("colorDes").GetComponent<TextMeshProUGUI>().text = "<b>" + Tools.tools.getLocalString(gc.tools.yokeConfig[gc.tools.huaiConfig[id].color].name) + "(" + colorNum + ")</b>:" + Tools.tools.getLocalString(gc.tools.yokeConfig[gc.tools.huaiConfig[id].color].des, new string[] { "{0}" }, new string[] { colorEffect });
    }
}
