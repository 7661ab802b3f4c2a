/*
 * Runs one whole game session: it starts or restores a run, builds a branching map of points, runs
 * the shop where Huai are bought, merged in threes and placed on six plane slots and five rest
 * slots, and drives the real-time fight. startGame either reads the ES3 keys that
 * saveBattleMessage writes or builds fresh state, then createMap and initMap lay out the points.
 * pointMap moves along mapConnect edges, and doThings opens the shop for a fight (nextBusiness,
 * then nextMission and startFight), the repair panel or an event. Any slot change goes through
 * renewPRData, which reads planeHuai and restHuai back from the headControl nodes and rebuilds the
 * per-cannon modifier arrays in renewHuaiEffect; checkYoke turns face and colour groups into the
 * skills startFight wires up. While fightState is set, Update launches enemy waves, moves debris,
 * regenerates mana and counts down skill cooldowns and effects; showMap ends the fight, pays
 * rewards and refreshes the shop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System.Linq;
using UnityEngine.SceneManagement;

/// <summary>
/// Holds all run state as public fields. headControl and enemyControl instances receive this object
/// through initHead and initEnemy. The two pointer interfaces let presses and drags on this object
/// steer fightPlane during a fight: OnPointerDown stores a grab offset and OnDrag applies it.
/// </summary>
public class gameControl : MonoBehaviour,IDragHandler, IPointerDownHandler
{
    public delegate void paintingCallback();

    public startControl sc;
    public Tools tools;

    public TextMeshProUGUI title;

    //business node
    public GameObject businessNode;

    //fight node
    public GameObject fightNode;

    /// <summary>
    /// Player ship. This class uses it for attack lookups (getAttack, getWingAttack), for firing
    /// (shotOnce) and for the cannon visuals (shotCannon). startFight calls initPlane on it before
    /// each fight.
    /// </summary>
    public planeControl fightPlane;

    public GameObject garbageNode;

    /// <summary>
    /// Holders for player bullets, enemy bullets and other fight objects. startGame and showMap
    /// destroy all their children. Update scrolls otherFather down 60 units per second while
    /// fightState is set.
    /// </summary>
    public Transform selfBulletFather, enemyBulletFather, otherFather;

    public GameObject chooseSideNode;

    //data message node

    public Text garbageText, coinNumText, levelText, bloodFText, renewShopPriceText;

    public Image bloodFBar;

    public Transform enemyFather;

    //public variable
    public int coinNum = 0, expNow = 0;

    /// <summary>
    /// Six plane slot objects, each with a headControl. Slot index i matches planeHuai[i],
    /// planeSide[i] and row i of cannonMap.
    /// </summary>
    public GameObject[] planeHuaiNode = new GameObject[6];

    /// <summary>
    /// Five rest slot objects with headControl, matched to restHuai and restSide by index. Bought,
    /// taken and generated Huai land in the first empty one.
    /// </summary>
    public GameObject[] restNode = new GameObject[5];

    public GameObject[] planeHuaiDierNode = new GameObject[6];

    public GameObject[] restDierNode = new GameObject[5];

    /// <summary>
    /// Five shop slots. shopNode carries the headControl that shows the item, shopPriceNode and
    /// shopPriceText show its cost, and buyAHuai(index) acts on one of them.
    /// </summary>
    public GameObject[] shopNode = new GameObject[5];

    public GameObject[] shopPriceNode = new GameObject[5];

    public GameObject[] fightSkillButton = new GameObject[6];

    public Text[] shopPriceText = new Text[5];

    public GameObject[] chooseSideButton = new GameObject[15];

    /// <summary>
    /// Counts of occupied plane and rest slots, recomputed by renewPRData. nextMission compares
    /// planeHuaiNumNow with level.
    /// </summary>
    [HideInInspector]
    public int planeHuaiNumNow = 0, restHuaiNumNow = 0;

    /// <summary>
    /// Each entry is {id, level}. The id indexes tools.huaiConfig and -1 marks an empty slot. The
    /// level runs from 1 to 3 and selects effect[level] and attackBase[level - 1]. renewPRData
    /// rebuilds both arrays from the slot nodes, so the headControl components hold the values the
    /// arrays copy.
    /// </summary>
    [HideInInspector]
    public int[][] planeHuai = new int[6][], restHuai = new int[5][];

    /// <summary>
    /// shopHuai holds, per shop slot, a huaiConfig id, -1 once the item is sold or the slot is
    /// empty, or -2 for a slot not yet unlocked. shopHuaiPrice is quality + 1, so a quality 2 item
    /// costs 3 coins.
    /// </summary>
    [HideInInspector]
    public int[] shopHuai = new int[5], shopHuaiPrice = new int[5];

    public TextMeshProUGUI[] shopHuaiName = new TextMeshProUGUI[5];

    /// <summary>
    /// level (1 to 6) caps how many Huai may sit on the plane and picks the renewRatio row;
    /// changeExp raises it. universeNum starts at 1, rises by one after each boss reward and is
    /// shown in the title.
    /// </summary>
    public int level = 1, universeNum = 1;

    /// <summary>
    /// Player blood, changed during play through changeBlood, which keeps planeBloodNow between 0
    /// and planeBloodMax.
    /// </summary>
    [HideInInspector]
    public int planeBloodMax = 100, planeBloodNow = 100;

    /// <summary>
    /// Additive attack speed bonus summed from Huai effects, passive skills and skill 103.
    /// renewHuaiEffect resets it to 0.
    /// </summary>
    public float planeAttackSpeedChange = 0f;
    public float planeAttackSpeedBase = 1f;

    /// <summary>
    /// Coin cost of a manual shop reroll in handRenewShop.
    /// </summary>
    public int renewShopPrice = 2;

    /// <summary>
    /// Set true by the second startFight delegate. Death, giving up and leaving through pause set
    /// it false. While it is false, Update, OnDrag, OnPointerDown and usePiu do nothing
    /// fight-related.
    /// </summary>
    [HideInInspector]
    public bool fightState = false;

    /// <summary>
    /// enemyConfig indices split by type (type 0 in the hand pool, every other type in the passive
    /// pool), plus every eventConfig index. All three are shuffled once per run. getABossEnemy and
    /// openEvent step through them with wrapping cursors, so an entry repeats only after a full
    /// pass.
    /// </summary>
    [HideInInspector]
    public List<int> enemyBossHandPool = new List<int>(), enemyBossPassivePool = new List<int>(), eventPool = new List<int>();

    /// <summary>
    /// Base enemy stats. startGame sets them to the same fixed values for every run.
    /// </summary>
    [HideInInspector]
    public int bossAttackBase = 0, enemyAttackBase = 0, bossBloodMaxBase = 0, enemyBloodMaxBase = 0;

    [HideInInspector]
    public float bossAttackSpeedBase = 0f, enemyAttackSpeedBase = 0f;

    public GameObject dataMessageNode;

    /// <summary>
    /// Ten background debris objects and their timers. A timer above 15 seconds respawns its object
    /// at the top.
    /// </summary>
    public GameObject[] garbageGroup = new GameObject[10];

    public float[] garbageSch = new float[10];

    /// <summary>
    /// 0 is map mode and 1 is endless. Only mode 0 scales the starting max blood and builds the
    /// enemy ratios in startGame, and only other modes record an endless best in endGame.
    /// </summary>
    public int gameMode;//0:map 1:endless

    /// <summary>
    /// For each slot, the side indices (columns of cannonMap) through which a Huai with attachNum
    /// &gt; 0 reaches neighbouring slots. An entry may be null; it is indexed only in the attachNum
    /// &gt; 0 branches.
    /// </summary>
    public int[][] planeSide = new int[6][], restSide = new int[5][];

    [HideInInspector]
    public List<enemyControl> enemyBossNow = new List<enemyControl>();

    /// <summary>
    /// Enemy config ids of the captains in the current fight: two for a boss node (hand, then
    /// passive), one for an elite, and null for a monster node.
    /// </summary>
    [HideInInspector]
    public int[] enemyBossCaptainNow;

    /// <summary>
    /// Enemy scaling ratios that startGame rebuilds from saveStepNum in map mode. In endless mode
    /// all of them stay 0.
    /// </summary>
    [HideInInspector]
    public float allEnemyABRatio = 0f, commonEnemyAttackRatio = 0f, bossEnemyAttackRatio = 0f, commonEnemyBloodRatio = 0f, bossEnemyBloodRatio = 0f, commonEnemyAttackSpeedRatio = 0f, bossEnemyAttackSpeedRatio = 0f, commonEnemyBulletSpeedRatio = 0f, bossEnemyBulletSpeedRatio = 0f, commonEnemyRefeshTimeRatio = 0f, bossEnemyRecoverRatio = 0f;

    [HideInInspector]
    public int wingAttackBase = 1;

    /// <summary>
    /// Difficulty step of the run. A new game copies it from sc.stepNumNow and it is saved with the
    /// run. It drives the ratios above and the unlock check in endGame.
    /// </summary>
    [HideInInspector]
    public int saveStepNum = 0;

    /// <summary>
    /// Map moves over the whole run, plus one per boss universe change. It drives growStep and the
    /// meat payout in endGame.
    /// </summary>
    [HideInInspector]
    public int universeStepNum = 0;

    public Transform[] wingNodeFatherArray = new Transform[2];

    [HideInInspector]
    public GameObject[] wingNodeArray = new GameObject[2];

    public bool haveAdsReborn = false;

    public GameObject startAds;

    [HideInInspector]
    public float wingAttackSpeed = 1f;

    public AudioSource fightBgm, bossBgm;

    [HideInInspector]
    public GameObject garbagePlant;

    public GameObject garbageFather;

    /// <summary>
    /// Reward scale: showMap pays (growStep + 1) times 2, 3 or 4 coins. It rises by 1 whenever
    /// universeStepNum % 10 is 5, and by 4 after each boss.
    /// </summary>
    public int growStep = 0;

    /// <summary>
    /// Enemies per wave group: 3 at the start of a run and one more after each boss. initEnemyGroup
    /// builds that many per group and activeEnemyGroup lays them out by it.
    /// </summary>
    public int commonGroupEnemyNum = 1;

    /// <summary>
    /// Seconds between wave launches before commonEnemyRefeshTimeRatio shortens the interval.
    /// </summary>
    public int commonGroupEnemyTime = 8;

    /// <summary>
    /// Ten prebuilt wave groups, each with an active flag and a remaining travel time. Update parks
    /// a group again when its time runs out.
    /// </summary>
    [HideInInspector]
    public List<List<enemyControl>> randomCommonEnemyGroup = new List<List<enemyControl>>();

    [HideInInspector]
    public List<bool> randomCommonEnemyActive = new List<bool>();

    [HideInInspector]
    public List<float> randomCommonEnemyCountTime = new List<float>();

    /// <summary>
    /// Parents of the ten wave groups. activeEnemyGroup moves the parent with a tween and the
    /// enemies ride along.
    /// </summary>
    public GameObject[] commonGroupFather = new GameObject[10];

    public Transform fightWingFather;

    [HideInInspector]
    public int[] wingBulletEffect;

    /// <summary>
    /// Run modifiers. Passive skills add to them in startFight, and Huai effect 113 raises piuCost.
    /// renewHuaiEffect resets all of them.
    /// </summary>
    public float enemySchDamageRatio = 0f;
    public float battleEndHealth = 0f;
    public float enemyBulletFlySpeedRatio = 0f;
    public float damageReduceRatio = 0f;
    public float manaSchRecover = 0f;
    public int battleEndCoin = 0;
    public int battleEndExp = 0;
    /// <summary>
    /// Mana multiplier for usePiu. A cast costs 333 * piuCost, so with manaMax 999 and piuCost 1 a
    /// full bar covers three casts.
    /// </summary>
    public int piuCost = 1;
    /// <summary>
    /// Per-cannon modifiers indexed by plane slot 0-5. renewHuaiEffect rebuilds them from scratch,
    /// and skills and piu volleys raise them further during a fight.
    /// </summary>
    [HideInInspector]
    public float[] cannonScale = new float[6];
    [HideInInspector]
    public float[] isBlock = new float[6];
    [HideInInspector]
    public bool[] canCross = new bool[6];
    [HideInInspector]
    public float[] hpMaxDamage = new float[6];
    [HideInInspector]
    public int[] canTrack = new int[6];
    [HideInInspector]
    public int[] continueNum = new int[6];
    [HideInInspector]
    public int[] doubleNum = new int[6];
    [HideInInspector]
    public float[] extraAttack = new float[6];
    [HideInInspector]
    public int[] lrExtraNum = new int[6];
    [HideInInspector]
    public float[] attackAddPiu = new float[6];
    /// <summary>
    /// skillSch is the remaining cooldown of each skill button (0 means ready) and skillCd is the
    /// full cooldown used for the bar fill. skillEffectSch is the remaining time of timed effect
    /// slot i, and skillEffectFactor is the amount Update removes when that slot expires.
    /// </summary>
    public float[] skillSch = new float[6];
    public float[] skillCd = new float[6];
    public float[] skillEffectSch = new float[6];
    public float[] skillEffectFactor = new float[6];

    /// <summary>
    /// Fight time limit, copied into timeSch by startFight.
    /// </summary>
    public float timeMax = 90f;

    /// <summary>
    /// Mana cap, used by changeMana for clamping and for the fill fraction.
    /// </summary>
    [HideInInspector]
    public int manaMax = 999;

    /// <summary>
    /// selfTimePauseState stops waves and debris. enemyTimePauseState stops those too, and also
    /// mana regeneration, cooldowns, timed skill effects, dragging and usePiu. selfHideState is set
    /// by skill 100 and cleared by Update.
    /// </summary>
    public bool selfTimePauseState = false;
    public bool enemyTimePauseState = false;
    public bool selfHideState = false;

    /// <summary>
    /// Protection charges shown on protectNode. changeProtect keeps the node visible only while the
    /// count is positive.
    /// </summary>
    public int protectNum = 0;

    /// <summary>
    /// The slot boosted by skill 102, and whether that slot could already cross before the skill.
    /// Update uses both to undo exactly what the skill changed.
    /// </summary>
    public int maxAtkPos = 0;

    public bool maxAtkCrossState = false;

    /// <summary>
    /// Type of the current node fight: 0 boss, 1 elite, 2 monster, set by nextBusiness.
    /// showReward's final step puts it back to -1.
    /// </summary>
    public int enemyTypeNow = -1;

    /// <summary>
    /// Boss spawned by startFight for every node type; it is also the first entry of enemyBossNow.
    /// </summary>
    public enemyControl bossPlane;

    public Transform extraGroup, bossGroup;

    /// <summary>
    /// Control flags. Any of them blocks dragging. sleepState and dizzyState also block skill
    /// buttons, and dizzyState blocks usePiu.
    /// </summary>
    public bool cantControlState = false;
    public bool sleepState = false;
    public bool dizzyState = false;

    public GameObject qianrenNode;

    /// <summary>
    /// Per-slot values from Huai effects 108, 114, 117 and 118, rebuilt in renewHuaiEffect.
    /// canAttackState defaults to true, and effect 114 turns it off for every neighbour of its
    /// slot.
    /// </summary>
    [HideInInspector]
    public float[] suckAttack = new float[6];

    [HideInInspector]
    public bool[] canAttackState = new bool[6];

    [HideInInspector]
    public float[] energyPerAttack = new float[6];

    [HideInInspector]
    public float[] energyAllAttack = new float[6];

    /// <summary>
    /// Cursors into enemyBossHandPool and enemyBossPassivePool. getABossEnemy advances and wraps
    /// them, and they are saved with the run.
    /// </summary>
    [HideInInspector]
    public int enemyHandBossIndex = 0;
    [HideInInspector]
    public int enemyPassiveBossIndex = 0;

    public GameObject protectNode;
    public Text protectNumText;

    public GameObject yokesNode;
    public GameObject[] yokeWing = new GameObject[2];
    /// <summary>
    /// wingEffect holds {type, stack count} pairs that setWingEffect turns into wing stats.
    /// </summary>
    [HideInInspector]
    public List<int[]> wingEffect = new List<int[]>();
    /// <summary>
    /// Colour index of each wing, or -1 when unpainted. checkYoke counts painted wings toward
    /// colour groups.
    /// </summary>
    public int[] wingPainting = new int[2] { -1, -1 };
    /// <summary>
    /// {ticket id, count} pairs, edited only through changeTicket and startGame.
    /// </summary>
    public List<int[]> ticket = new List<int[]>();

    /// <summary>
    /// Looping pulse tweens, kept so that closePainting, closeOriSale, closeCopy, changeShopMatch
    /// and changeTicket can kill them and reset the scale.
    /// </summary>
    public DG.Tweening.Sequence[] yokeWingSeq = new DG.Tweening.Sequence[2];

    public DG.Tweening.Sequence[] yokePlaneSeq = new DG.Tweening.Sequence[6];

    public DG.Tweening.Sequence[] yokeRestSeq = new DG.Tweening.Sequence[6];

    /// <summary>
    /// Twelve display nodes each for face and colour groups. checkYoke fills one node per group and
    /// hides the rest.
    /// </summary>
    public GameObject[] faceYokeNode = new GameObject[12], colorYokeNode = new GameObject[12];

    /// <summary>
    /// faceYoke and colorYoke hold {key, member count} groups built by checkYoke. yokeHandSkill and
    /// yokePassiveSkill hold {effect id, tier} for groups that reached a tier; startFight turns
    /// them into buttons and passive bonuses.
    /// </summary>
    [HideInInspector]
    public List<int[]> faceYoke = new List<int[]>(), colorYoke = new List<int[]>(), yokeHandSkill = new List<int[]>(), yokePassiveSkill = new List<int[]>();
    public Text[] wingAttackText = new Text[2];

    /// <summary>
    /// True while the shop screen is up: set by nextBusiness, cleared by startFight and showMap.
    /// showWingEffect only opens while it is set.
    /// </summary>
    public bool businessState = false;

    public DG.Tweening.Sequence[] shopHuaiSeq = new DG.Tweening.Sequence[5];

    public bool shopState = true;

    /// <summary>
    /// When set, showMap keeps the current shop stock with initShop(false) instead of rerolling it.
    /// </summary>
    [HideInInspector]
    public bool lockShopState = false;

    public GameObject lockImage, unlockImage;

    public Transform yokeMessageNode;

    /// <summary>
    /// Seconds since the last wave launch, seconds since the last mana tick, and fight time
    /// remaining.
    /// </summary>
    public float commonEnemySch = 0f;
    public float manaSch = 0f, timeSch = 0f;

    [HideInInspector]
    public int manaNow = 0;

    /// <summary>
    /// Mana bar; its fill is always manaNow / manaMax.
    /// </summary>
    public Image manaFillImage;

    public Transform huaiMessageNode;

    /// <summary>
    /// mapMessage[i] is {x, y, type}, with type -1 start, 0 boss, 1 elite, 2 monster, 3 repair, 4
    /// event. mapConnect[i] lists the point indices reachable from point i; it exists for every
    /// point except the final boss.
    /// </summary>
    [HideInInspector]
    public List<int[]> mapMessage, mapConnect;

    public Transform mapPointFather, mapLineFather;

    /// <summary>
    /// Index of the map point the plane currently sits on.
    /// </summary>
    [HideInInspector]
    public int mapPlanePosition = 0;

    public GameObject mapNode;

    public GameObject mapPlaneNode;

    /// <summary>
    /// Blocks input while active: during the 1 second map move and during endGame's closing
    /// sequence.
    /// </summary>
    public GameObject cantTouchNode;

    /// <summary>
    /// Number of map rows. createMap puts one start point in row 0, one boss point in the last row,
    /// and two or three points in each row between.
    /// </summary>
    [HideInInspector]
    int cengNum = 10;

    /// <summary>
    /// Point buttons by index, rebuilt by initMap. doThings disables the one just visited.
    /// </summary>
    public List<GameObject> mapPointNode;

    [HideInInspector]
    public float smallRepairRatio = 0f;

    /// <summary>
    /// Total number of map points. It sets the length of mapPointInteractable and the point loop in
    /// initMap.
    /// </summary>
    public int allPointNum = 0;

    /// <summary>
    /// False for visited points. initMap disables their buttons, and the array is saved with the
    /// run.
    /// </summary>
    public bool[] mapPointInteractable;

    public GameObject eventNode;

    public int eventIndex=0;

    public GameObject endPlayerNode;

    public TextMeshProUGUI endTitleText;

    public GameObject endMessageNode,yokeRestNode, endBestNode;

    public Text endMeatNum;

    public TextMeshProUGUI endResult,endTips,endBestText;

    public TextMeshProUGUI yokeFaceTitle;

    public TextMeshProUGUI yokeColorTitle;

    public GameObject enemyMessageNode;

    /// <summary>
    /// Counter changed by changeLight and floored at 0. The four header texts are white only while
    /// it is 0.
    /// </summary>
    private int lightCount = 0;

    public GameObject repairNode;

    public TextMeshProUGUI smallRepairDesText;

    /// <summary>
    /// Wing stats derived by setWingEffect from wingEffect. showReward stops offering effect types
    /// 2, 3 and 4 once wingDoubleNum, wingContineNum or wingExtraNum reaches 4.
    /// </summary>
    [HideInInspector]
    public float wingAttackRatio = 0f, wingAttackSpeedRatio = 0f;

    [HideInInspector]
    public int wingContineNum = 0, wingDoubleNum = 0, wingExtraNum = 0;

    public GameObject rewardNode;

    public GameObject paintingNode;

    public GameObject businessHideNode;

    /// <summary>
    /// Set by the paint ticket. While it is set, and neither sale nor copy mode is on, wingButton
    /// opens the colour palette.
    /// </summary>
    [HideInInspector]
    public bool changeWingColorState = false;

    public GameObject wingEffectNode;

    public GameObject bagNode;

    public GameObject showTicketNode;

    /// <summary>
    /// Modes set by the sale and copy tickets, during which every occupied slot pulses.
    /// closeOriSale and closeCopy clear them.
    /// </summary>
    public bool saleOriState, copyState;

    public TextMeshProUGUI ticketAllNumText;

    public Transform ticketBag;

    public DG.Tweening.Sequence ticketBagSeq;

    public GameObject pauseNode;

    public Transform selfDialog;

    public TextMeshProUGUI selfDialogText;

    /// <summary>
    /// Pointer position minus plane position at press time, so a drag keeps the grab point under
    /// the finger.
    /// </summary>
    private Vector2 offsetPos;

    /// <summary>
    /// Set by OnPointerDown and cleared by endGame and by the death dialog. OnDrag moves the plane
    /// only while it is set.
    /// </summary>
    public bool onDragState;

    /// <summary>
    /// Exp needed to leave levels 1 to 5. Level 6 is the cap, so there is no sixth entry. From
    /// level 1, 2 exp reach level 2, then 4 more reach level 3.
    /// </summary>
    [HideInInspector]
    private static int[] levelStep = new int[] { 2, 4, 8, 16, 32 };

    /// <summary>
    /// Shop quality odds in percent: the row is level - 1 and the column is quality 0 to 4, with
    /// each row summing to 100. initShop walks a 0-99 roll through the row: at level 3 a roll of 93
    /// fails against 60 and drops to 33, then 33 &lt; 35 gives quality 1.
    /// </summary>
    [HideInInspector]
    private static int[][] renewRatio = new int[][]
    {
        new int[] { 100, 0, 0, 0, 0 },
        new int[] { 70, 30, 0, 0, 0 },
        new int[] { 60, 35, 5, 0, 0 },
        new int[] { 50, 35, 15, 0, 0 },
        new int[] { 40, 35, 20, 5, 0 },
        new int[] { 30, 30, 30, 10, 0 }
    };

    /// <summary>
    /// Plane slot adjacency: cannonMap[slot][side] is the neighbouring slot reached from that slot
    /// through that side, or -1. An attached Huai looks up cannonMap[j][planeSide[j][k]], while
    /// effects that hit every neighbour loop over the whole row. From slot 0, side 1 reaches slot
    /// 2.
    /// </summary>
    [HideInInspector]
    private static int[][] cannonMap = new int[][]
    {
        new int[] { -1, 2, 1, -1, -1, -1 },
        new int[] { 2, 4, 3, -1, -1, 0 },
        new int[] { -1, 5, 4, 1, 0, -1 },
        new int[] { 4, -1, -1, -1, -1, 1 },
        new int[] { 5, -1, -1, 3, 1, 2 },
        new int[] { -1, -1, -1, 4, 2, -1 }
    };

    /// <summary>
    /// Per-stack value of wing effect types 0-4: a percent for types 0 and 1, a flat count for
    /// types 2-4.
    /// </summary>
    private static int[] wingEffectPer = new int[] { 50, 50, 1, 1, 1 };

    /// <summary>
    /// Exclusive upper bound for random wing effect types in showReward.
    /// </summary>
    public static int wingEffectNum = 5;

    /// <summary>
    /// Prepares a run in mode gm. It hides every panel except the map and destroys objects left
    /// from an earlier run. It then restores the saved run when sc.haveSaveData is not -1, or
    /// builds a new one. Finally it applies setup shared by both paths: slot nodes, wing colours,
    /// enemy scaling, header texts, base stats, music and debris.
    /// </summary>
    public void startGame(int gm)
    {
        this.gameObject.SetActive(true);
        GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
        mapNode.SetActive(true);
        dataMessageNode.SetActive(true);
        rewardNode.SetActive(false);

        fightNode.SetActive(false);
        businessNode.SetActive(false);
        eventNode.SetActive(false);

        // Skill buttons stay hidden until startFight shows one per hand skill.
        for (int i=0;i< fightSkillButton.Length; i++)
        {
            fightSkillButton[i].SetActive(false);
        }

        for (int i = 0; i < 5; i++)
        {
            shopNode[i].SetActive(false);
            shopPriceNode[i].SetActive(false);
            shopHuaiName[i].gameObject.SetActive(false);
        }
        
        // New arrays of nulls, so a new run starts without side data. The load path below replaces
        // both arrays with the saved values.
        planeSide = new int[6][];
        restSide = new int[5][];

        for (int i = 0; i < planeSide.Length; i++)
        {
            planeSide[i] = null;
        }
        for (int i = 0; i < restSide.Length; i++)
        {
            restSide[i] = null;
        }

        //clean map
        foreach (Transform child in mapPointFather)
        {
            // Destroy takes effect at the end of the frame, so each loop over a transform's
            // children still visits every child.
            Destroy(child.gameObject);
        }
        foreach (Transform child in mapLineFather)
        {
            Destroy(child.gameObject);
        }

        foreach (Transform child in bagNode.transform.Find("scroll/view/content/wing"))
        {
            Destroy(child.gameObject);
        }

        foreach (Transform child in bagNode.transform.Find("scroll/view/content/ticket"))
        {
            Destroy(child.gameObject);
        }

        //clean used bullet
        foreach (Transform child in selfBulletFather)
        {
            Destroy(child.gameObject);
        }

        foreach (Transform child in enemyBulletFather)
        {
            Destroy(child.gameObject);
        }

        foreach (Transform child in otherFather)
        {
            Destroy(child.gameObject);
        }

        for (int i = 0; i < commonGroupFather.Length; i++)
        {
            foreach (Transform child in commonGroupFather[i].transform)
            {
                Destroy(child.gameObject);
            }
        }

        foreach (Transform child in extraGroup)
        {
            Destroy(child.gameObject);
        }

        foreach (Transform child in bossGroup)
        {
            Destroy(child.gameObject);
        }

        foreach (Transform child in garbageFather.transform)
        {
            Destroy(child.gameObject);
        }

        //load data
        if (sc.haveSaveData != -1)
        {
            // Restore path. Every key read here is written by saveBattleMessage, and the mode
            // comes from the save flag, not from gm.
            gameMode = sc.haveSaveData;
            coinNum = ES3.Load<int>("coinNum");
            saveStepNum = ES3.Load<int>("saveStepNum");
            level = ES3.Load<int>("level");
            expNow = ES3.Load<int>("expNow");
            universeNum = ES3.Load<int>("universeNum");
            planeBloodNow = ES3.Load<int>("planeBloodNow");
            planeBloodMax = ES3.Load<int>("planeBloodMax");
            enemyBossHandPool = ES3.Load<List<int>>("enemyBossHandPool");
            enemyBossPassivePool = ES3.Load<List<int>>("enemyBossPassivePool");
            eventPool = ES3.Load<List<int>>("eventPool");
            wingPainting = ES3.Load<int[]>("wingPainting");
            enemyHandBossIndex = ES3.Load<int>("enemyHandBossIndex");
            enemyPassiveBossIndex = ES3.Load<int>("enemyPassiveBossIndex");
            eventIndex = ES3.Load<int>("eventIndex");
            allPointNum = ES3.Load<int>("allPointNum");
            mapMessage = ES3.Load<List<int[]>>("mapMessage");
            mapConnect = ES3.Load<List<int[]>>("mapConnect");
            mapPlanePosition = ES3.Load<int>("mapPlanePosition");
            universeStepNum = ES3.Load<int>("universeStepNum");
            planeHuai = ES3.Load<int[][]>("planeHuai");
            restHuai = ES3.Load<int[][]>("restHuai");
            shopHuai = ES3.Load<int[]>("shopHuai");
            wingEffect = ES3.Load<List<int[]>>("wingEffect");
            ticket = ES3.Load<List<int[]>>("ticket");
            haveAdsReborn = ES3.Load<bool>("haveAdsReborn");
            lockShopState = ES3.Load<bool>("lockShopState");
            mapPointInteractable = ES3.Load<bool[]>("mapPointInteractable");
            growStep = ES3.Load<int>("growStep");
            commonGroupEnemyNum = ES3.Load<int>("commonGroupEnemyNum");
            planeSide = ES3.Load<int[][]>("planeSide");
            restSide = ES3.Load<int[][]>("restSide");

            // initMap rebuilds the map from the loaded lists but parks the plane at point 0. The
            // next line must come after it to move the plane to the saved point, 50 units below
            // it.
            initMap();
            mapPlaneNode.GetComponent<RectTransform>().anchoredPosition = new Vector2(mapMessage[mapPlanePosition][0], mapMessage[mapPlanePosition][1] - 50);
            // false reuses the saved shopHuai ids instead of rolling new stock.
            initShop(false);
        }
        else//new game
        {
            // New run path. The pools are built and shuffled, createMap generates a fresh map, and
            // then slots, shop and stats are reset.
            haveAdsReborn = false;
            gameMode = gm;
            saveStepNum = sc.stepNumNow;

            //set enemy boss pool
            enemyBossHandPool = new List<int>();
            enemyBossPassivePool = new List<int>();
            // Enemies of config type 0 go to the hand pool; every other type goes to the passive
            // pool.
            for (int i = 0; i < tools.enemyConfig.Count; i++)
            {
                if(tools.enemyConfig[i].type == 0)
                {
                    enemyBossHandPool.Add(i);
                }
                else
                {
                    enemyBossPassivePool.Add(i);
                }
            }

            // Shuffling once per run makes getABossEnemy hand out every pool entry once before any
            // repeats.
            enemyBossHandPool = Tools.RandomSortList(enemyBossHandPool);
            enemyBossPassivePool = Tools.RandomSortList(enemyBossPassivePool);

            //set event pool
            eventPool = new List<int>();
            // Every event index enters the pool, and openEvent steps through the shuffled order.
            for (int i = 0; i < tools.eventConfig.Count; i++)
            {
                eventPool.Add(i);
            }

            eventPool = Tools.RandomSortList(eventPool);

            //init yoke
            wingPainting = new int[2] { -1, -1 };

            //init map
            createMap();

            //init ads
            if (Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.WindowsPlayer && sc.guideStep>=4)
            {
                // The opening ad offer appears only off Windows and once sc.guideStep is at least
                // 4. Listeners are removed before new ones are added, so a second run does not
                // stack a second handler on the same buttons.
                startAds.SetActive(true);
                startAds.transform.Find("yes").GetComponent<Button>().onClick.RemoveAllListeners();
                startAds.transform.Find("no").GetComponent<Button>().onClick.RemoveAllListeners();
                startAds.transform.Find("yes").GetComponent<Button>().onClick.AddListener(delegate
                {
                    tools.playAudio("click", false, sc.sfxVolume);
                    sc.playAds(delegate ()
                    {
                        startAds.SetActive(false);
                        // The ad callback adds 2 coins; changeCoin type 1 always adds.
                        changeCoin(1, 2);
                    });
                });
                startAds.transform.Find("no").GetComponent<Button>().onClick.AddListener(delegate
                {
                    tools.playAudio("click", false, sc.sfxVolume);
                    startAds.SetActive(false);
                });
            }
            //init 6 head id
            for (int i = 0; i < 6; i++)
            {
                // {-1, -1} marks an empty slot, both for initHead and for every check in this
                // class that tests id -1.
                planeHuai[i] = new int[2];
                planeHuai[i][0] = -1;
                planeHuai[i][1] = -1;
            }

            //init 5 rest id
            for (int i = 0; i < 5; i++)
            {
                restHuai[i] = new int[2];
                restHuai[i][0] = -1;
                restHuai[i][1] = -1;
            }

            //init 5 shop id
            for (int i = 0; i < 5; i++)
            {
                // -1 marks an empty shop entry until initShop(true) below rolls ids into it.
                shopHuai[i] = -1;
            }

            ticket = new List<int[]>();

            // Fresh run values: 1 coin, level 1, universe 1, and every pool cursor at the start.
            expNow = 0;
            level = 1;
            coinNum = 1;
            universeNum = 1;
            enemyHandBossIndex = 0;
            enemyPassiveBossIndex = 0;
            eventIndex = 0;
            universeStepNum = 0;

            lockShopState = false;

            // The shop roll after this reads planeHuai and restHuai through is3Star and
            // changeShopMatch, so the empty slots above must be set first.
            wingEffect = new List<int[]>();

            //renew shop
            initShop(true);

            if (gameMode == 0)
            {
                // Map mode scales the starting max blood by sc.huaiHealthDamageRatio: a ratio of
                // 0.5 gives (int)(100 * 1.5) = 150. Endless mode keeps 100.
                planeBloodMax = (int)(100f * (1f + sc.huaiHealthDamageRatio));
            }
            else
            {
                planeBloodMax = 100;
            }

            planeBloodNow = planeBloodMax;

            growStep = 0;

            // Three enemies per wave group at the start; each boss victory adds one.
            commonGroupEnemyNum = 3;
        } 

        // Recomputes wing stats from wingEffect, which is empty for a new run and loaded for a
        // restored one.
        setWingEffect();

        for (int i = 0; i < 6; i++)
        {
            // Each slot node gets its id, slot kind (0 for plane slots, 1 for rest slots, 2 for
            // shop slots in this class), level, index, this controller and its side data.
            planeHuaiNode[i].GetComponent<headControl>().initHead(planeHuai[i][0], 0, planeHuai[i][1], i, this, planeSide[i]);
        }

        for (int i = 0; i < 5; i++)
        {
            restNode[i].GetComponent<headControl>().initHead(restHuai[i][0], 1, restHuai[i][1], i, this, restSide[i]);
        }

        for (int i=0;i<2;i++)
        {
            if(wingPainting[i]!=-1)
            {
                // Painted wings show their colour; unpainted wings are set back to white so an
                // earlier run's colour does not remain.
                yokeWing[i].GetComponent<Image>().color = tools.getColor(wingPainting[i]);
            }
            else
            {
                yokeWing[i].GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
            }
        }

        // The bag counter shows the total count over all ticket entries, not the number of
        // distinct ids.
        int ticketNum = 0;

        for(int i=0;i< ticket.Count;i++)
        {
            ticketNum += ticket[i][1];
        }

        ticketAllNumText.text = ticketNum.ToString();

        commonEnemyAttackRatio = 0f;
        bossEnemyAttackRatio = 0f;
        commonEnemyBloodRatio = 0f;
        bossEnemyBloodRatio = 0f;
        commonEnemyAttackSpeedRatio = 0f;
        bossEnemyAttackSpeedRatio = 0f;
        commonEnemyBulletSpeedRatio = 0f;
        bossEnemyBulletSpeedRatio = 0f;
        commonEnemyRefeshTimeRatio = 0f;
        bossEnemyRecoverRatio = 0f;

        allEnemyABRatio = 0f;

        // Map mode difficulty. Every step adds 0.1 to allEnemyABRatio, and step k adds to one
        // ratio chosen by k % 10. With saveStepNum 12, steps 1 and 11 give common attack 0.4,
        // steps 2 and 12 give boss attack 0.4, steps 3 to 9 give 0.2 each, and step 10 gives boss
        // recover 0.05.
        if(gameMode==0)
        {
            //set enemy level
            allEnemyABRatio = saveStepNum * 0.1f;


            for (int i = 1; i < saveStepNum + 1; i++)
            {
                // Remainders 1-9 each add 0.2 to their own ratio and remainder 0 adds 0.05, so
                // each ratio grows once per ten steps.
                switch (i % 10)
                {
                    case 1:
                        commonEnemyAttackRatio += 0.2f;
                        break;
                    case 2:
                        bossEnemyAttackRatio += 0.2f;
                        break;
                    case 3:
                        commonEnemyBloodRatio += 0.2f;
                        break;
                    case 4:
                        bossEnemyBloodRatio += 0.2f;
                        break;
                    case 5:
                        commonEnemyAttackSpeedRatio += 0.2f;
                        break;
                    case 6:
                        bossEnemyAttackSpeedRatio += 0.2f;
                        break;
                    case 7:
                        commonEnemyBulletSpeedRatio += 0.2f;
                        break;
                    case 8:
                        bossEnemyBulletSpeedRatio += 0.2f;
                        break;
                    case 9:
                        commonEnemyRefeshTimeRatio += 0.2f;
                        break;
                    case 0:
                        bossEnemyRecoverRatio += 0.05f;
                        break;
                }
            }
        }


        coinNumText.text = coinNum.ToString();
        renewShopPriceText.text = renewShopPrice.ToString();
        // Shows text such as LV3(2/8). At level 6 the ternary shows MAX, which keeps the index
        // away from levelStep[5], a slot the array does not have.
        levelText.text = "LV" + level + "(" + (level >= 6 ? "MAX" : expNow + "/" + levelStep[level - 1]) + ")";

        title.text = Tools.tools.getLocalString("title", new string[1] { "{0}" }, new string[1] { universeNum.ToString() });

        // The cast to float comes first, because integer division would give 0 for any partly
        // filled bar.
        bloodFBar.fillAmount = (float)planeBloodNow / planeBloodMax;
        bloodFText.text = planeBloodNow + "/" + planeBloodMax;

        // Base enemy stats are identical for every run; difficulty enters only through the ratios
        // above.
        bossAttackBase = 10;
        bossAttackSpeedBase = 2;
        bossBloodMaxBase = 1200;
        enemyAttackBase = 2;
        enemyAttackSpeedBase = 1;
        enemyBloodMaxBase = 15;

        fightPlane.transform.localScale = new Vector2(0.65f, 0.65f);

        fightWingFather.GetComponent<CanvasGroup>().alpha = 1;

        endPlayerNode.SetActive(false);
        endPlayerNode.GetComponent<RectTransform>().anchoredPosition = new Vector2(-1000f, 60f);
        endTitleText.color = new Color(0f, 0f, 0f, 0f);

        // Wing base attack, and the repair share of 20 % of max blood that openRepair shows.
        wingAttackBase = 20;
        smallRepairRatio = 0.2f;

        // Reads the slots back from their nodes before checkYoke, which groups the plane Huai by
        // face and colour.
        renewPRData();
        checkYoke();

        // Both tracks start looping. The boss track is stopped at once, and only startFight plays
        // it, for a boss node.
        fightBgm = tools.playAudio("fightBgm",true,sc.bgmVolume);
        bossBgm = tools.playAudio("bossBgm", true, sc.bgmVolume);
        bossBgm.Stop();
        sc.homeBgm.Stop();


        // Debris objects are created far below the view at y -10000. Update's y < -1200 check
        // respawns garbagePlant on the first fight frame.
        garbagePlant = tools.setAObject(tools.loadPrefab("garbage"), garbageFather.transform, new Vector2(0f, -10000f));

        for (int i=0;i<10;i++)
        {
            garbageGroup[i] = tools.setAObject(tools.loadPrefab("garbage2"), garbageFather.transform, new Vector2(0f, -10000f));
            // Timers start at 0, 1.5, ... 13.5 seconds, so the ten pieces cross the 15 second
            // respawn threshold one at a time, 1.5 s apart.
            garbageSch[i] = i * 1.5f;
        }

        fightPlane.GetComponent<CanvasGroup>().alpha = 1;
    }

    /// <summary>
    /// Starts the fight for the current node after checking the plane. More placed Huai than level
    /// is refused with a tip, fewer asks for confirmation, and an exact match starts at once.
    /// </summary>
    public void nextMission()
    {
        tools.playAudio("click", false, sc.sfxVolume);
        if (planeHuaiNumNow > level)
        {
            tools.showSmallTips("moreHuai", new string[1] { "{0}" }, new string[1] { level.ToString() });
        }
        else if(planeHuaiNumNow<level)
        {
            tools.setADialog("emptyStart", "yes", "no", delegate ()
            {
               startFight();
            }, delegate ()
            {
                // cancel
            }, true);
        }
        else
        {
            startFight();
        }
    }

    /// <summary>
    /// Sets up a fight through tools.loadBlack. The first delegate resets fight state, spawns the
    /// boss and wave groups, builds skill buttons and applies passive group bonuses. The second
    /// delegate sets fightState and opens the enemy panel, which pauses the game until
    /// closeEnemyMessage.
    /// </summary>
    void startFight()
    {
        tools.loadBlack(delegate ()
        {
            // The plane starts near the bottom with an empty mana bar. The wing holder is moved
            // onto it here because OnDrag only moves them together while the pointer is moving.
            fightPlane.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -500f);
            manaNow = 0;
            manaFillImage.fillAmount = (float)manaNow / manaMax;
            fightWingFather.position = fightPlane.transform.position;
            dataMessageNode.SetActive(false);

            // The fight clock starts at timeMax. The shop flags are cleared, so showWingEffect
            // stays closed during the fight.
            timeSch = timeMax;

            businessNode.SetActive(false);
            businessState = false;
            yokesNode.SetActive(false);

            fightNode.SetActive(true);

            fightPlane.initPlane();

            // Bullet and mana ball pools are filled here; showMap empties them again.
            tools.initBulletPool(new string[] { "bullet1", "bullet2", "bullet3", "bullet4","piuBullet" });
            tools.initManaBallPool();

            //reset skill effect
            for (int i = 0; i < 6; i++)
            {
                // Timed effects from the last fight are dropped without their undo step in Update.
                // renewHuaiEffect, which showMap runs, rebuilds the values those effects changed.
                skillEffectSch[i] = 0f;
                skillEffectFactor[i] = 0f;
            }

            // All control and pause flags start cleared, so nothing from the previous fight
            // affects this one.
            selfTimePauseState = false;
            enemyTimePauseState = false;
            cantControlState = false;
            selfHideState = false;
            sleepState = false;
            dizzyState = false;

            enemyBossNow = new List<enemyControl>();

            qianrenNode.SetActive(false);

            // Type 1 sets the count, here to 0, so any protection comes only from passive effect
            // 11 below.
            changeProtect(1, 0);

            commonEnemySch = 0f;

            // Boss nodes get two captains, one from each pool, and switch to the boss track.
            // Elites get one captain from either pool. Monster nodes get none.
            switch (enemyTypeNow)
            {
                case 0:
                    enemyBossCaptainNow = new int[2];
                    enemyBossCaptainNow[0] = getABossEnemy(1);
                    enemyBossCaptainNow[1] = getABossEnemy(2);
                    fightBgm.Stop();
                    bossBgm.Play();
                    break;
                case 1:
                    enemyBossCaptainNow = new int[1];
                    enemyBossCaptainNow[0] = getABossEnemy(0);
                    break;
                case 2:
                    enemyBossCaptainNow = null;
                    break;
            }

            // Every node type spawns a boss plane drawn from constConfig[0].bossPool. Only the
            // captains and the flags passed to initEnemy vary by node.
            int bossId = tools.constConfig[0].bossPool[Random.Range(0, tools.constConfig[0].bossPool.Length)];

            bossPlane = tools.setAObject(tools.loadPrefab("enemy/boss" + bossId), bossGroup, new Vector2(0, 390f)).GetComponent<enemyControl>();

            bossPlane.initEnemy(enemyBossCaptainNow, this, true, true);

            // Fills the enemy info panel with the blood, attack and speed the boss reports after
            // initEnemy.
            reloadEnemyMessage(bossId, enemyBossCaptainNow, bossPlane.bloodMax, bossPlane.getAttack(), bossPlane.getAttackSpeed());

            // enemyBossNow is the list that pause and endGame destroy when the player leaves.
            enemyBossNow.Add(bossPlane);

            //the group will be used when game starts
            initEnemyGroup();

            //yoke skill
            int deleteId = -1;
            // initEnemyGroup has just built the ten wave groups. If the boss has deleteASkill, one
            // random hand skill button index is made non-interactable; deleteId -1 matches no
            // button.
            if (bossPlane.deleteASkill)
            {
                deleteId = Random.Range(0, yokeHandSkill.Count);
            }

            // Resets all six buttons and their listeners, so closures from the previous fight
            // cannot fire.
            for (int i=0;i< fightSkillButton.Length; i++)
            {
                fightSkillButton[i].SetActive(false);
                fightSkillButton[i].GetComponent<Button>().interactable = true;
                fightSkillButton[i].GetComponent<Button>().onClick.RemoveAllListeners();
            }

            for (int i = 0; i < yokeHandSkill.Count; i++)
            {
                // Button i gets yokeHandSkill[i], which is {effect id, tier}.
                setSkillButton(i, yokeHandSkill[i][0], yokeHandSkill[i][1], deleteId);
            }

            //yoke passive skill
            for (int i = 0; i < yokePassiveSkill.Count; i++)
            {
                // Passive groups: effect[0] of the config entry picks the bonus and effect[tier]
                // gives its size. The values add onto fields that renewHuaiEffect has set and are
                // reset by it after the fight.
                int effectId = tools.yokeConfig[yokePassiveSkill[i][0]].effect[0];
                float effectFactor = tools.yokeConfig[yokePassiveSkill[i][0]].effect[yokePassiveSkill[i][1]];

                int randomId = 0;
                int effectLevelId = 0;

                switch (effectId)
                {
                    //attack+
                    case 0:
                        for (int j = 0; j < 6; j++)
                        {
                            // A factor of 20 adds 0.2 to every slot's extraAttack.
                            extraAttack[j] += effectFactor / 100f;
                        }
                        break;
                    //attack speed+
                    case 1:
                        planeAttackSpeedChange += effectFactor / 100f;
                        break;
                    //attack continue+
                    case 2:
                        for (int j = 0; j < 6; j++)
                        {
                            continueNum[j] += (int)effectFactor;
                        }
                        break;
                    case 3:
                        // Only cooldowns set by the hand skill loop are shortened: a factor of 25
                        // turns a 10 second cooldown into 10 / 1.25 = 8. The extra button from
                        // effect 5 sits at index yokeHandSkill.Count, outside this loop.
                        for (int j = 0; j < yokeHandSkill.Count; j++)
                        {
                            skillCd[j] = skillCd[j] / (1 + effectFactor / 100f);
                        }
                        break;
                    case 4:
                        battleEndHealth += effectFactor / 100f;
                        break;
                    case 5:
                        // Adds one extra button at index yokeHandSkill.Count that copies a random
                        // hand skill. A factor of exactly 2 gives tier 1; any other value gives
                        // tier 2.
                        if (yokeHandSkill.Count > 0)
                        {
                            randomId = Random.Range(0, yokeHandSkill.Count);
                            effectLevelId = 0;
                            if(effectFactor == 2f)
                            {
                                effectLevelId = 1;
                            }
                            else
                            {
                                effectLevelId = 2;
                            }

                            setSkillButton(yokeHandSkill.Count, yokeHandSkill[randomId][0], effectLevelId, deleteId);
                        }
                        break;
                    case 6:
                        if (effectFactor > 0)
                        {
                            // Starting mana: a factor of 30 gives (int)(999 * 30 / 100) = 299.
                            changeMana(1, (int)(manaMax * effectFactor / 100f));
                            tools.playAudio("energy", false, sc.sfxVolume);
                        }
                        break;
                    case 7:
                        for (int j = 0; j < 6; j++)
                        {
                            doubleNum[j] += (int)effectFactor;
                        }
                        break;
                    case 8:
                        damageReduceRatio += effectFactor / 100f;
                        break;
                    case 9:
                        manaSchRecover += effectFactor / 100f;
                        break;
                    case 10:
                        battleEndCoin += (int)effectFactor;
                        break;
                    case 11:
                        if (effectFactor > 0)
                        {
                            // Sets, rather than adds, the protection count to the factor.
                            changeProtect(1, (int)effectFactor);
                        }
                        break;
                    case 12:
                        battleEndExp += (int)effectFactor;
                        break;
                }
            }
        },delegate (){
            // From here Update runs the fight. The enemy panel pauses the game until the player
            // closes it.
            fightState = true;
            showEnemyMessage();
            if(sc.guideStep == 1)
            {
                tools.goGuide(200);
            }
        });
    }

    /// <summary>
    /// Shows button i for the yoke skill id at the given tier and wires its click. A click fires
    /// only when the cooldown is 0 and the player is neither asleep nor dizzy. It restarts the
    /// cooldown, runs the skill by id, and then lets every plane Huai react through
    /// setCannonSkillEffect.
    /// </summary>
    void setSkillButton(int i, int id, int level, int deleteId)
    {
        fightSkillButton[i].SetActive(true);
        fightSkillButton[i].transform.Find("cdBar").GetComponent<Image>().fillAmount = 0f;

        // The button picked by the boss's deleteASkill is shown but cannot be pressed.
        if (deleteId == i)
        {
            fightSkillButton[i].GetComponent<Button>().interactable = false;
        }

        fightSkillButton[i].transform.Find("image").GetComponent<Image>().sprite = tools.skillImage.GetSprite("skill" + id);
        // The cooldown comes from cd[level - 1], while the effect size used on click comes from
        // effect[level]; the passive loop in startFight reads effect[0] as the effect id.
        skillCd[i] = tools.yokeConfig[id].cd[level - 1];
        skillSch[i] = 0f;

        // Copies for the closure, so each listener keeps its own index and id.
        int ind = i;

        int indId = id;

        fightSkillButton[i].GetComponent<Button>().onClick.AddListener(delegate
        {
            tools.playAudio("click", false, sc.sfxVolume);
            // Using a skill also ends an enemy time stop.
            if (skillSch[ind] <= 0&& !sleepState && !dizzyState)
            {
                if(enemyTimePauseState)
                {
                    enemyTimePauseState = false;
                }
                skillSch[ind] = skillCd[ind];
                float effectFactor = tools.yokeConfig[indId].effect[level];

                // Highest current attack among occupied slots, used as the base for skills 106 and
                // 109.
                float attackMaxNow = 0f;

                for (int j = 0; j < 6; j++)
                {
                    if (planeHuai[j][0] != -1)
                    {
                        if (fightPlane.getAttack(j) > attackMaxNow)
                        {
                            attackMaxNow = fightPlane.getAttack(j);
                        }
                    }
                }

                // Every cast shows a dialog line keyed by the skill id and shakes the view.
                showDialog("yokeDialog" + indId);

                shakeCamera(1, 10, 10);

                switch (indId)
                {
                    // 100: hidden for effectFactor seconds, with the ship centre blacked out.
                    // Update's effect slot 0 restores both.
                    case 100:
                        //Good-bye
                        skillEffectSch[0] += effectFactor;
                        selfHideState = true;
                        fightPlane.transform.Find("mid").GetComponent<Image>().color = new Color(0f, 0f, 0f, 255f);
                        break;
                    // 101: own time stop for effectFactor seconds. Wave and debris tweens pause,
                    // and Update stops launching waves; Update's slot 1 resumes them.
                    case 101:
                        //Your illusion monster
                        skillEffectSch[1] += effectFactor;

                        selfTimePauseState = true;

                        for (int j = 0; j < commonGroupFather.Length; j++)
                        {
                            commonGroupFather[j].transform.DOPause();
                        }
                        garbagePlant.transform.DOPause();
                        for (int j = 0; j < 10; j++)
                        {
                            garbageGroup[j].transform.DOPause();
                        }
                        break;
                    // 102: for 5 seconds the strongest cannon doubles in size, can cross and gains
                    // effectFactor % extra attack. skillEffectFactor[2] keeps the added amount so
                    // Update can subtract it.
                    case 102:
                        //Penalty Ray
                        skillEffectSch[2] += 5f;
                        skillEffectFactor[2] = effectFactor / 100f;

                        int[] attack = new int[6];

                        for (int j = 0; j < 6; j++)
                        {
                            if (planeHuai[j][0] != -1)
                            {
                                attack[j] = fightPlane.getAttack(j);
                            }
                            else
                            {
                                // Empty slots get -1, so Tools.MaxIndex picks an occupied slot
                                // whenever one exists.
                                attack[j] = -1;
                            }
                        }

                        maxAtkPos = Tools.MaxIndex(attack);

                        fightPlane.shotCannon[maxAtkPos].GetComponent<RectTransform>().localScale = new Vector2(fightPlane.shotCannon[maxAtkPos].GetComponent<RectTransform>().localScale.x * 2f, fightPlane.shotCannon[maxAtkPos].GetComponent<RectTransform>().localScale.y * 2f);

                        cannonScale[maxAtkPos] += 5f;

                        // maxAtkCrossState records that crossing was already on, so expiry in
                        // Update only turns off crossing this skill added.
                        if (canCross[maxAtkPos] == true)
                        {
                            maxAtkCrossState = true;
                        }
                        else
                        {
                            maxAtkCrossState = false;
                            canCross[maxAtkPos] = true;
                        }

                        extraAttack[maxAtkPos] += effectFactor / 100f;
                        break;
                    // 103: +3 attack speed for effectFactor seconds (cast to int). Update
                    // subtracts the stored 3 when it expires.
                    case 103:
                        //super-fast
                        skillEffectSch[3] += (int)effectFactor;
                        skillEffectFactor[3] = 3f;

                        planeAttackSpeedChange += 3f;
                        break;
                    // 104: effectFactor times, it picks one other button that is still cooling
                    // down and cuts its remaining time to 0.1 s, so that button is ready within a
                    // few frames. A round with no such button does nothing.
                    case 104:
                        //Dizzy bell
                        for (int j = 0; j < (int)effectFactor; j++)
                        {
                            List<int> active = new List<int>();

                            for (int k = 0; k < yokeHandSkill.Count; k++)
                            {
                                if (skillSch[k] > 0 && k != ind)
                                {
                                    active.Add(k);
                                }
                            }

                            if (active.Count > 0)
                            {
                                skillSch[active[Random.Range(0, active.Count)]] = 0.1f;
                            }
                        }
                        break;
                    // 105: for 5 seconds occupied slots gain effectFactor double shots. Update's
                    // slot 5 removes the same amount from the slots that are occupied when it
                    // expires.
                    case 105:
                        //Double eyes
                        skillEffectSch[5] += 5f;
                        skillEffectFactor[5] = effectFactor;

                        for (int j = 0; j < 6; j++)
                        {
                            if (planeHuai[j][0] != -1)
                            {
                                doubleNum[j] += (int)effectFactor;
                            }
                        }
                        break;
                    // 106: a long bullet from the ship dealing attackMaxNow * effectFactor / 100,
                    // so 80 attack at 150 gives 120.
                    case 106:
                        //big bullet
                        GameObject bigBullet = tools.setAObject(tools.loadPrefab("bullet/longBullet"), fightPlane.transform, new Vector2(0f, 20f));
                        bigBullet.GetComponent<longBullet>().initLongBullet(true, this, (int)(attackMaxNow*effectFactor / 100f),0.2f,this.gameObject);
                        break;
                    // 107: one piu volley without paying mana.
                    case 107:
                        //boom
                        piuOnce();
                        break;
                    // 108: recycles every bullet component under enemyBulletFather.
                    case 108:
                        //clean all enemy bullet
                        foreach(Transform trans in enemyBulletFather)
                        {
                            if(trans.GetComponent<bullet>())
                            {
                                trans.GetComponent<bullet>().recycle(0);
                            }
                        }
                        break;
                    // 109: a full-screen hit of attackMaxNow * effectFactor / 100 through shotAHe.
                    case 109:
                        //he
                        shotAHe((int)(attackMaxNow * effectFactor / 100f), 1f);
                        break;
                }

                //set cannon effect
                for (int j = 0; j < 6; j++)
                {
                    // After any skill, each occupied slot's Huai reacts on its own slot (attachNum
                    // 0), or on each occupied neighbour it attaches to. Sides whose cannonMap
                    // value is -1 are skipped.
                    if (planeHuai[j][0] != -1)
                    {
                        if (tools.huaiConfig[planeHuai[j][0]].attachNum == 0)
                        {
                            setCannonSkillEffect(j, j);
                        }
                        else
                        {
                            for (int k = 0; k < tools.huaiConfig[planeHuai[j][0]].attachNum; k++)
                            {
                                int cannonIndex = cannonMap[j][planeSide[j][k]];

                                if (cannonIndex != -1)
                                {
                                    if (planeHuai[cannonIndex][0] != -1)
                                    {
                                        setCannonSkillEffect(j, cannonIndex);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        });
    }

    /// <summary>
    /// Applies the skill reaction of the Huai in slot ind to slot pos, with effect[0] as the id and
    /// effect[level] as the size. The bonuses stay for the rest of the fight, so every skill use
    /// stacks them until renewHuaiEffect resets them.
    /// </summary>
    void setCannonSkillEffect(int ind, int pos)
    {
        float effectFactor = tools.huaiConfig[planeHuai[ind][0]].effect[planeHuai[ind][1]];
        int effectId = tools.huaiConfig[planeHuai[ind][0]].effect[0];

        switch (effectId)
        {
            case 109:
                extraAttack[pos] += effectFactor / 100f;
                break;
            // 110 ignores pos and boosts every neighbour of ind instead.
            case 110:
                for (int k = 0; k < cannonMap[ind].Length; k++)
                {
                    //find effected cannon
                    if (cannonMap[ind][k] != -1)
                    {
                        extraAttack[cannonMap[ind][k]] += effectFactor / 100f;
                    }
                }
                break;
            case 111:
                planeAttackSpeedChange += effectFactor / 100f;
                break;
            case 112:
                // 112 refills mana: a factor of 10 gives (int)(999 * 0.1) = 99.
                changeMana(1, (int)(manaMax * effectFactor / 100f));
                tools.playAudio("energy", false, sc.sfxVolume);
                break;
        }
    }

    /// <summary>
    /// Returns the next boss enemy id. Type 1 draws from the hand pool, type 2 from the passive
    /// pool, and type 0 from either on a 50/50 roll. Both cursors wrap to 0 once they reach their
    /// pool size, so a pool of 3 repeats its shuffled order every 3 draws. An empty pool throws
    /// when indexed.
    /// </summary>
    public int getABossEnemy(int type)
    {
        int id = 0;

        switch (type)
        {
            case 0:
                if (Random.Range(0, 100) >= 50)
                {
                    id = enemyBossHandPool[enemyHandBossIndex];
                    enemyHandBossIndex ++;
                }
                else
                {
                    id = enemyBossPassivePool[enemyPassiveBossIndex];
                    enemyPassiveBossIndex ++;
                }
                break;
            case 1:
                id = enemyBossHandPool[enemyHandBossIndex];
                enemyHandBossIndex++;
                break;
            case 2:
                id = enemyBossPassivePool[enemyPassiveBossIndex];
                enemyPassiveBossIndex ++;
                break;
        }

        if(enemyHandBossIndex>= enemyBossHandPool.Count)
        {
            enemyHandBossIndex = 0;
        }

        if(enemyPassiveBossIndex>= enemyBossPassivePool.Count)
        {
            enemyPassiveBossIndex = 0;
        }

        return id;
    }

    /// <summary>
    /// Type 0 removes num charges and type 1 sets the count to num. Type 0 can push the count below
    /// 0, and the node hides at any value of 0 or less.
    /// </summary>
    public void changeProtect(int type, int num)
    {
        switch (type)
        {
            case 0:
                protectNum -= num;
                break;
            case 1:
                protectNum = num;
                break;
        }

        if(protectNum<=0)
        {
            protectNode.SetActive(false);
        }
        else
        {
            protectNode.SetActive(true);
        }

        protectNumText.text = protectNum.ToString();
    }

    /// <summary>
    /// Spawns an allEffect object in the fight node that carries the damage. The coroutine destroys
    /// it after the next fixed update.
    /// </summary>
    public void shotAHe(int damage,float scale)
    {
        GameObject go = tools.setAObject(tools.loadPrefab("bullet/allEffect"), fightNode.transform, new Vector2(0f, 0f));
        go.GetComponent<allDamage>().initAllDamage(damage, this,true,0, gameObject);
        StartCoroutine(destroyNextFrame(go));
    }

    /// <summary>
    /// Waits for the next physics step before destroying, so the object exists for one fixed
    /// update.
    /// </summary>
    IEnumerator destroyNextFrame(GameObject go)
    {
        yield return new WaitForFixedUpdate();
        Destroy(go);
    }

    /// <summary>
    /// Rebuilds the ten wave groups for a fight. Each gets commonGroupEnemyNum random enemies from
    /// constConfig[0].randCommonEnemyPool, parked at (10000, 10000) under its commonGroupFather.
    /// They are initialised with the last flag false, the same call Update uses to park a group.
    /// showMap destroys these children after the fight.
    /// </summary>
    public void initEnemyGroup()
    {
        randomCommonEnemyGroup = new List<List<enemyControl>>();
        randomCommonEnemyActive = new List<bool>();

        for (int i = 0; i < 10; i++)
        {
            randomCommonEnemyGroup.Add(new List<enemyControl>());
            randomCommonEnemyActive.Add(false);

            randomCommonEnemyCountTime.Add(0f);

            for (int j = 0; j < commonGroupEnemyNum; j++)
            {
                GameObject go = tools.setAObject(tools.loadPrefab("enemy/enemy"+tools.constConfig[0].randCommonEnemyPool[Random.Range(0, tools.constConfig[0].randCommonEnemyPool.Length)]), commonGroupFather[i].transform, new Vector2(10000f, 10000f));
                randomCommonEnemyGroup[i].Add(go.GetComponent<enemyControl>());
                go.GetComponent<enemyControl>().initEnemy(null, this, false, false);
            }
        }
    }

    /// <summary>
    /// Launches one random idle wave group. orientation picks the path: 0 top to bottom over 8 s, 1
    /// left to right over 5 s, 2 right to left over 5 s. forwardOrientation staggers the formation.
    /// With all ten groups busy nothing happens.
    /// </summary>
    public void activeEnemyGroup()
    {
        //get unactive one
        List<int> unactiveIndex = new List<int>();

        for (int i = 0; i < 10; i++)
        {
            if (!randomCommonEnemyActive[i])
            {
                unactiveIndex.Add(i);
            }
        }

        //start one
        if (unactiveIndex.Count > 0)
        {
            // Any idle group may be chosen.
            int index = unactiveIndex[Random.Range(0, unactiveIndex.Count)];

            randomCommonEnemyActive[index] = true;

            // Random.Range with int arguments excludes the maximum, so both rolls give 0, 1 or 2.
            int orientation = Random.Range(0, 3);

            int forwardOrientation = Random.Range(0, 3);

            // With int arguments the tilt is -45 to 44 degrees.
            float clampAngel = Random.Range(-45 , 45);

            // Members are spaced 70 apart and centred: with 3 enemies startX is -70, giving x =
            // -70, 0 and 70.
            float startX = -(commonGroupEnemyNum - 1) * 35;

            for (int j = 0; j < commonGroupEnemyNum; j++)
            {
                float startY = 0f;

                // The formation is staggered in y. Case 0 steps down 35 per member (3 enemies: 35,
                // 0, -35), case 1 steps up, and case 2 keeps a flat line.
                switch (forwardOrientation)
                {
                    case 0:
                        startY = (commonGroupEnemyNum - 1) * 17.5f- 35 * j;
                        break;
                    case 1:
                        startY = -(commonGroupEnemyNum - 1) * 17.5f+ 35 * j;
                        break;
                    case 2:
                        startY = 0;
                        break;
                }

                randomCommonEnemyGroup[index][j].GetComponent<RectTransform>().anchoredPosition = new Vector2(startX + 70 * j, startY);
                randomCommonEnemyGroup[index][j].initEnemy(null, this, false, true);
                randomCommonEnemyGroup[index][j].transform.eulerAngles = new Vector3(0, 0, clampAngel);
            }

            int needX = 0;
            int needY = 0;

            switch (orientation)
            {
                case 0:

                    // Orientation 0 starts above the top at a random x kept inside ±315 minus the
                    // half width, then falls below the bottom over 8 s: for 3 enemies from y 725
                    // to -785.
                    commonGroupFather[index].GetComponent<RectTransform>().anchoredPosition = new Vector2(Random.Range(-315 + (commonGroupEnemyNum-1)*35, 316 - (commonGroupEnemyNum - 1) * 35), (commonGroupEnemyNum - 1) * 17.5f+ 50f+ 360f + 280f);

                    commonGroupFather[index].transform.DOLocalMoveY(-((commonGroupEnemyNum - 1) * 17.5f + 50 + 360 + 340), 8f);

                    // The travel time equals the tween length, so Update parks the group right
                    // when it leaves the screen.
                    randomCommonEnemyCountTime[index] = 8f;
                    break;
                case 1:
                    switch (forwardOrientation)
                    {
                        case 0:
                            // Side paths start at y 100..399 and end 385 lower, the mirror of that
                            // for the other stagger, or level for a flat line. needX is used as
                            // the end y.
                            needY = Random.Range(100, 400);
                            needX = needY - 385;
                            break;
                        case 1:
                            needY = Random.Range(-400, -100);
                            needX = needY + 385;
                            break;
                        case 2:
                            needY = Random.Range(-400, 400);
                            needX = needY;
                            break;
                    }

                    // Starts past the left edge and ends past the right edge over 5 s; for 3
                    // enemies from x -480 to 520. Orientation 2 mirrors this.
                    commonGroupFather[index].GetComponent<RectTransform>().anchoredPosition = new Vector2(-(commonGroupEnemyNum - 1) * 35 -50- 360, needY);

                    commonGroupFather[index].transform.DOLocalMove(new Vector2((commonGroupEnemyNum - 1) * 35+50+400, needX), 5);

                    randomCommonEnemyCountTime[index] = 5f;
                    break;
                case 2:
                    switch (forwardOrientation)
                    {
                        case 0:
                            needY = Random.Range(-400, -100);
                            needX = needY + 385;
                            break;
                        case 1:
                            needY = Random.Range(100, 400);
                            needX = needY - 385;
                            break;
                        case 2:
                            needY = Random.Range(-400, 400);
                            needX = needY;
                            break;
                    }

                    commonGroupFather[index].GetComponent<RectTransform>().anchoredPosition = new Vector2((commonGroupEnemyNum - 1) * 35 + 50 + 360, needY);

                    commonGroupFather[index].transform.DOLocalMove(new Vector2(-(commonGroupEnemyNum - 1) * 35 - 50 -400, needX), 5);

                    randomCommonEnemyCountTime[index] = 5f;
                    break;
            }
        }
    }

    /// <summary>
    /// Advances the fight while fightState is set, in three layers. With neither time stop active,
    /// waves launch, wave timers run and debris moves. Without the enemy time stop, mana
    /// regenerates and cooldowns and timed skill effects count down. otherFather always drifts
    /// down.
    /// </summary>
    void Update()
    {
        if(fightState)
        {
            if (!selfTimePauseState && !enemyTimePauseState)
            {
                commonEnemySch += Time.deltaTime;

                // Waves launch every commonGroupEnemyTime / (1 + commonEnemyRefeshTimeRatio)
                // seconds: 8 / 1.4, about 5.7 s, at a ratio of 0.4.
                if (commonEnemySch > (commonGroupEnemyTime / (1 + commonEnemyRefeshTimeRatio)))
                {
                    commonEnemySch = 0f;
                    activeEnemyGroup();
                }

                // Counts down each travelling group. At zero the group is marked idle, its tween
                // is killed so it stops moving the parent, and every member is parked off screen
                // and re-initialised.
                for (int i = 0; i < randomCommonEnemyCountTime.Count; i++)
                {
                    if (randomCommonEnemyCountTime[i] > 0)
                    {
                        randomCommonEnemyCountTime[i] -= Time.deltaTime;

                        if (randomCommonEnemyCountTime[i] <= 0)
                        {
                            randomCommonEnemyActive[i] = false;
                            commonGroupFather[i].transform.DOKill();
                            for (int j = 0; j < commonGroupEnemyNum; j++)
                            {
                                randomCommonEnemyGroup[i][j].GetComponent<RectTransform>().anchoredPosition = new Vector2(10000, 10000);
                                randomCommonEnemyGroup[i][j].initEnemy(null, this, false, false);
                            }
                        }
                    }
                }

                // Respawns at y 1200 with random x, rotation and a scale of 0.5-0.99, then falls
                // to -1201 over 15 s. Ending below -1200 makes this check fire again on arrival.
                if (garbagePlant.GetComponent<RectTransform>().anchoredPosition.y < -1200f)
                {
                    garbagePlant.GetComponent<RectTransform>().anchoredPosition = new Vector2(Random.Range(-400, 400), 1200f);
                    garbagePlant.transform.localRotation = Quaternion.Euler(0f, 0f, Random.Range(0, 360));
                    float scale = Random.Range(50, 100) / 100f;
                    garbagePlant.transform.localScale = new Vector2(scale, scale);
                    garbagePlant.transform.DOKill();
                    garbagePlant.transform.DOLocalMoveY(-1201f, 15);
                }

                for (int i = 0; i < 10; i++)
                {
                    garbageSch[i] += Time.deltaTime;

                    // Each debris piece recycles on its own 15 second timer, wherever its tween
                    // has got to.
                    if (garbageSch[i] > 15f)
                    {
                        garbageSch[i] = 0f;
                        garbageGroup[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(Random.Range(-400, 400), 1200f);
                        garbageGroup[i].transform.localRotation = Quaternion.Euler(0f, 0f, Random.Range(0, 360));
                        // Integer range 30-79, so the scale runs from 0.3 to 0.79.
                        float scale = Random.Range(30, 80) / 100f;
                        garbageGroup[i].transform.localScale = new Vector2(scale, scale);
                        garbageGroup[i].transform.DOKill();
                        garbageGroup[i].transform.DOLocalMoveY(-1201f, 15);
                    }
                }
            }

            // The enemy time stop freezes everything below; the player's own time stop does not.
            if(!enemyTimePauseState)
            {
                if(manaSchRecover>0)
                {
                    manaSch += Time.deltaTime;

                    // Mana ticks once per second: manaSchRecover 0.05 adds (int)(0.05 * 999) = 49
                    // per tick. Resetting to 0 drops the fraction of a second past the tick.
                    if(manaSch>1)
                    {
                        manaSch = 0f;
                        changeMana(1, (int)(manaSchRecover * manaMax));
                    }
                }

                for (int i=0;i< fightSkillButton.Length; i++)
                {
                    if (skillSch[i] > 0f)
                    {
                        skillSch[i] -= Time.deltaTime;

                        if (skillSch[i] <= 0f)
                        {
                            skillSch[i] = 0f;
                        }

                        // The bar shows the remaining fraction, so 3 s left of a 12 s cooldown
                        // fills a quarter.
                        fightSkillButton[i].transform.Find("cdBar").GetComponent<Image>().fillAmount = skillSch[i] / skillCd[i];
                    }
                }

                for (int i = 0; i < skillEffectSch.Length; i++)
                {
                    if (skillEffectSch[i]>0)
                    {
                        skillEffectSch[i] -= Time.deltaTime;

                        // Expiry runs once: the timer is clamped to 0, so the > 0 test skips it
                        // afterwards.
                        if(skillEffectSch[i]<=0f)
                        {
                            skillEffectSch[i] = 0;

                            // Each case undoes what the matching skill applied in setSkillButton.
                            switch (i)
                            {
                                case 0:
                                    selfHideState = false;
                                    fightPlane.transform.Find("mid").GetComponent<Image>().color = new Color(255f, 255f, 255f, 255f);
                                    break;
                                // Skill 101 ends: own time resumes and the paused tweens play
                                // again.
                                case 1:
                                    selfTimePauseState = false;
                                    for (int j = 0; j < commonGroupFather.Length; j++)
                                    {
                                        commonGroupFather[j].transform.DOPlay();
                                    }
                                    garbagePlant.transform.DOPlay();
                                    for (int j = 0; j < 10; j++)
                                    {
                                        garbageGroup[j].transform.DOPlay();
                                    }
                                    break;
                                // Skill 102 ends. The cannon is halved back, the 5 extra scale
                                // removed, crossing turned off only if the skill added it, and the
                                // stored extra attack subtracted.
                                case 2:
                                    //Penalty Ray

                                    fightPlane.shotCannon[maxAtkPos].GetComponent<RectTransform>().localScale = new Vector2(fightPlane.shotCannon[maxAtkPos].GetComponent<RectTransform>().localScale.x / 2f, fightPlane.shotCannon[maxAtkPos].GetComponent<RectTransform>().localScale.y/2f);

                                    cannonScale[maxAtkPos] -= 5f;

                                    if (maxAtkCrossState == false)
                                    {
                                        canCross[maxAtkPos] = false;
                                    }

                                    extraAttack[maxAtkPos] -= skillEffectFactor[i];

                                    break;
                                // Skill 103 ends: the stored 3 is cast to int before it is
                                // subtracted.
                                case 3:
                                    //super-fast
                                    planeAttackSpeedChange -= (int)skillEffectFactor[i];
                                    break;
                                case 4:
                                    for (int j = 0; j < 6; j++)
                                    {
                                        if (planeHuai[j][0] != -1)
                                        {
                                            continueNum[j] -= (int)skillEffectFactor[i];
                                        }
                                    }
                                    break;
                                // Skill 105 ends: the double shots are removed from the slots
                                // occupied now.
                                case 5:
                                    //Double eyes

                                    for (int j = 0; j < 6; j++)
                                    {
                                        if (planeHuai[j][0] != -1)
                                        {
                                            doubleNum[j] -= (int)skillEffectFactor[i];
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
            }

            // otherFather scrolls down 60 units per second on every fight frame, time stops
            // included.
            otherFather.transform.position = new Vector2(otherFather.transform.position.x,otherFather.transform.position.y - 60f * Time.deltaTime);
        }
    }

    /// <summary>
    /// Changes mana and redraws the bar. Type 0 spends num only if manaNow covers it, and it is the
    /// only type that can return true. Type 1 adds up to manaMax. Type 2 subtracts down to 0.
    /// </summary>
    public bool changeMana(int type,int num)
    {
        bool back = false;

        switch (type)
        {
            case 0:
                if(manaNow>=num)
                {
                    manaNow -= num;
                    back = true;
                }
                break;
            case 1:
                manaNow += num;
                if(manaNow> manaMax)
                {
                    manaNow = manaMax;
                }
                break;
            case 2:
                manaNow -= num;
                if(manaNow<0)
                {
                    manaNow = 0;
                }
                break;
        }

        manaFillImage.fillAmount = (float)manaNow / manaMax;

        return back;
    }

    /// <summary>
    /// Fires a piu volley if the fight is running, neither the enemy time stop nor dizziness is
    /// active, and 333 * piuCost mana can be paid. changeMana is evaluated last, so mana is spent
    /// only when the other checks pass. A cast also wakes the player.
    /// </summary>
    public void usePiu()
    {
        if(!enemyTimePauseState && !dizzyState && fightState && changeMana(0,333 * piuCost))
        {
            sleepState = false;
            piuOnce();
        }
    }

    /// <summary>
    /// Rebuilds planeHuai and restHuai from the id and level on each slot's headControl, recounts
    /// occupied slots and recomputes every per-cannon modifier. Any change to a slot's headControl
    /// needs this call before the arrays are read again.
    /// </summary>
    public void renewPRData()
    {
        planeHuaiNumNow = 0;
        restHuaiNumNow = 0;

        for (int i=0;i<6;i++)
        {
            planeHuai[i] = new int[] { planeHuaiNode[i].GetComponent<headControl>().id, planeHuaiNode[i].GetComponent<headControl>().level };

            if (planeHuai[i][0] != -1)
            {
                planeHuaiNumNow++;
            }
        }
        
        for (int i = 0; i < 5; i++)
        {
            restHuai[i] = new int[] { restNode[i].GetComponent<headControl>().id, restNode[i].GetComponent<headControl>().level };

            if (restHuai[i][0] != -1)
            {
                restHuaiNumNow++;
            }
        }
        
        renewHuaiEffect();
    }

    /// <summary>
    /// Fires one piu volley in three steps. It gathers shot modifiers from the plane Huai, fires
    /// one shot plus piuCanTrack tracking shots through fightPlane.shotOnce, and then applies the
    /// lasting per-slot bonuses the shot triggers. A Huai acts on its own slot when attachNum is 0;
    /// otherwise it acts on each occupied slot it attaches to through planeSide and cannonMap.
    /// </summary>
    public void piuOnce()
    {
        float piuIsBlock = 0f;
        bool piuCanCross = false;
        float piuCannonScale = 0f;
        float piuHpMaxDamage = 0f;
        int piuDoubleNum = 0;
        int piuCanTrack = 0;
        int piuContinueNum = 0;
        int piuLrExtraNum = 0;
        float piuDamageRatio = 0f;
        int piuDizzyTime = 0;
        int piuDamageExtra = 0;

        for (int j = 0; j < 6; j++)
        {
            if (planeHuai[j][0] != -1)
            {
                // Local function that adds the piu modifier of the Huai in slot ind, measured
                // against slot pos, to the locals above.
                void setBase(int ind,int pos)
                {
                    float effectFactor = tools.huaiConfig[planeHuai[ind][0]].effect[planeHuai[ind][1]];
                    int effectId = tools.huaiConfig[planeHuai[ind][0]].effect[0];

                    switch (effectId)
                    {
                        case 0:
                            piuIsBlock += effectFactor / 100f;
                            break;
                        case 1:
                            piuCanCross = true;
                            piuCannonScale += effectFactor / 100f;
                            break;
                        case 2:
                            piuHpMaxDamage += effectFactor / 100f;
                            break;
                        case 3:
                            piuCanTrack += (int)effectFactor;
                            break;
                        case 6:
                            piuDoubleNum += (int)effectFactor;
                            break;
                        case 7:
                            piuContinueNum += (int)effectFactor;
                            break;
                        case 8:
                            piuLrExtraNum += (int)effectFactor;
                            break;
                        case 10:
                            piuDamageRatio += effectFactor / 100f;
                            break;
                        case 11:
                            piuDizzyTime += (int)effectFactor;
                            break;
                        case 12:
                            // 12 adds a share of slot pos's attack: factor 50 at attack 40 gives
                            // 20 extra damage.
                            piuDamageExtra += (int)(fightPlane.getAttack(pos, -1) * effectFactor / 100f);
                            break;
                        // 16 adds a share of every occupied neighbour's attack: factor 50 with
                        // neighbours at 40 and 60 gives 20 + 30 = 50.
                        case 16:
                            for (int k = 0; k < cannonMap[pos].Length; k++)
                            {
                                if (cannonMap[pos][k] != -1 && planeHuai[cannonMap[pos][k]][0] != -1)
                                {
                                    piuDamageExtra += (int)(fightPlane.getAttack(cannonMap[pos][k], -1) * effectFactor / 100f);
                                }
                            }
                            break;
                    }
                }

                if (tools.huaiConfig[planeHuai[j][0]].attachNum == 0)
                {
                    setBase(j, j);
                }
                else
                {
                    for (int k = 0; k < tools.huaiConfig[planeHuai[j][0]].attachNum; k++)
                    {
                        int cannonIndex = cannonMap[j][planeSide[j][k]];

                        if (cannonIndex != -1)
                        {
                            if (planeHuai[cannonIndex][0] != -1)
                            {
                                setBase(j, cannonIndex);
                            }
                        }
                    }
                }
            }
        }

        // The first shot always has crossing on. The tracking shots pass piuCanCross and the
        // tracking flag true.
        fightPlane.shotOnce(-2, piuCannonScale, piuIsBlock,true, piuHpMaxDamage,false,piuContinueNum,piuDoubleNum,piuLrExtraNum,piuDamageRatio,piuDamageExtra,piuDizzyTime);

        for (int i = 0; i < piuCanTrack; i++)
        {
            fightPlane.shotOnce(-2, piuCannonScale, piuIsBlock, piuCanCross, piuHpMaxDamage, true, piuContinueNum, piuDoubleNum, piuLrExtraNum, piuDamageRatio, piuDamageExtra, piuDizzyTime);
        }

        for (int j = 0; j < 6; j++)
        {
            if (planeHuai[j][0] != -1)
            {
                // Local function for bonuses the volley leaves behind. They last until
                // renewHuaiEffect, so every piu stacks them again.
                void setEffect(int ind,int pos)
                {
                    float effectFactor = tools.huaiConfig[planeHuai[ind][0]].effect[planeHuai[ind][1]];
                    int effectId = tools.huaiConfig[planeHuai[ind][0]].effect[0];
                    switch (effectId)
                    {
                        case 4:
                            extraAttack[pos] += effectFactor / 100f;
                            break;
                        case 5:
                            lrExtraNum[pos] += (int)effectFactor;
                            break;
                        // 9 ignores pos and boosts every neighbour of ind.
                        case 9:
                            for (int k = 0; k < cannonMap[ind].Length; k++)
                            {
                                //find effected cannon
                                if (cannonMap[ind][k] != -1)
                                {
                                    //debuff/buff based on id
                                    extraAttack[cannonMap[ind][k]] += effectFactor / 100f;
                                }
                            }
                            break;
                        case 13:
                            doubleNum[pos] += (int)effectFactor;
                            break;
                        case 14:
                            continueNum[pos] += (int)effectFactor;
                            break;
                        case 15:
                            planeAttackSpeedChange += effectFactor / 100f;
                            break;
                    }
                }

                if (tools.huaiConfig[planeHuai[j][0]].attachNum == 0)
                {
                    setEffect(j, j);
                }
                else
                {
                    for (int k = 0; k < tools.huaiConfig[planeHuai[j][0]].attachNum; k++)
                    {
                        int cannonIndex = cannonMap[j][planeSide[j][k]];

                        if (cannonIndex != -1)
                        {
                            if (planeHuai[cannonIndex][0] != -1)
                            {
                                setEffect(j, cannonIndex);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resets every run modifier and per-cannon array, then reapplies the standing effects (ids
    /// 100-118) of each plane Huai. It runs from renewPRData after any slot change and from showMap
    /// after a fight, which removes whatever skills, passive groups and piu volleys added.
    /// </summary>
    public void renewHuaiEffect()
    {
        planeAttackSpeedChange = 0f;
        enemySchDamageRatio = 0f;
        battleEndHealth = 0f;
        enemyBulletFlySpeedRatio = 0f;
        damageReduceRatio = 0f;
        manaSchRecover = 0f;
        battleEndCoin = 0;
        battleEndExp = 0;
        piuCost = 1;

        // New arrays replace the old ones, and the loop sets the same defaults explicitly;
        // canAttackState defaults to true.
        cannonScale = new float[6];
        isBlock = new float[6];
        canCross = new bool[6];
        hpMaxDamage = new float[6];
        canTrack = new int[6];
        continueNum = new int[6];
        doubleNum = new int[6];
        extraAttack = new float[6];
        lrExtraNum = new int[6];
        suckAttack = new float[6];
        attackAddPiu = new float[6];
        canAttackState = new bool[6];
        energyPerAttack = new float[6];
        energyAllAttack = new float[6];

        for (int i=0;i<6;i++)
        {
            cannonScale[i] = 0f;
            isBlock[i] = 0f;
            canCross[i] = false;
            hpMaxDamage[i] = 0f;
            canTrack[i] = 0;
            continueNum[i] = 0;
            doubleNum[i] = 0;
            extraAttack[i] = 0f;
            lrExtraNum[i] = 0;
            suckAttack[i] = 0f;
            attackAddPiu[i] = 0f;
            canAttackState[i] = true;
            energyPerAttack[i] = 0f;
            energyAllAttack[i] = 0f;

            // Empty slots add nothing. A Huai with attachNum 0 acts on its own slot, otherwise on
            // each occupied slot reached through its sides.
            if(planeHuai[i][0]!=-1)
            {
                if (tools.huaiConfig[planeHuai[i][0]].attachNum == 0)
                {
                    setEffect(i, i);
                }
                else
                {
                    for (int j = 0; j < tools.huaiConfig[planeHuai[i][0]].attachNum; j++)
                    {
                        int cannonIndex = cannonMap[i][planeSide[i][j]];

                        if (cannonIndex != -1)
                        {
                            if (planeHuai[cannonIndex][0] != -1)
                            {
                                setEffect(i, cannonIndex);
                            }
                        }
                    }
                }

                // Declared after its first use, which C# allows for local functions. It reads the
                // Huai in slot ind and writes to slot pos.
                void setEffect(int ind,int pos)
                {
                    float effectFactor = tools.huaiConfig[planeHuai[ind][0]].effect[planeHuai[ind][1]];
                    int effectId = tools.huaiConfig[planeHuai[ind][0]].effect[0];
                    switch (effectId)
                    {
                        case 100:
                            isBlock[pos] += effectFactor / 100f;
                            break;
                        case 102:
                            hpMaxDamage[pos] += effectFactor / 100f;
                            break;
                        case 103:
                            canTrack[pos] += (int)effectFactor;
                            break;
                        case 104:
                            extraAttack[pos] += effectFactor / 100f;
                            break;
                        case 105:
                            doubleNum[pos] += (int)effectFactor;
                            break;
                        case 106:
                            continueNum[pos] += (int)effectFactor;
                            break;
                        case 107:
                            lrExtraNum[pos] += (int)effectFactor;
                            break;
                        // 108 writes to the source slot ind: factor % of the attackBase of the
                        // Huai at pos, at that Huai's level, scaled in map mode by
                        // sc.huaiHealthDamageRatio and cast to int. Factor 10 on attackBase 50
                        // with ratio 0 gives 5.
                        case 108:
                            suckAttack[ind] += (int)(effectFactor / 100f * tools.huaiConfig[planeHuai[pos][0]].attackBase[planeHuai[pos][1] - 1] * (1 + ((gameMode == 0) ? sc.huaiHealthDamageRatio : 0)));
                            break;
                        // 113 raises piuCost by one per application, so each one adds 333 to the
                        // piu mana cost.
                        case 113:
                            piuCost++;
                            extraAttack[pos] += effectFactor / 100f;
                            break;
                        // 114 boosts pos and disables attacking on every neighbour of pos.
                        case 114:
                            extraAttack[pos] += effectFactor / 100f;
                            for (int k = 0; k < cannonMap[pos].Length; k++)
                            {
                                if (cannonMap[pos][k] != -1)
                                {
                                    canAttackState[cannonMap[pos][k]] = false;
                                }
                            }
                            break;
                        case 115:
                            attackAddPiu[pos] += effectFactor / 100f;
                            break;
                        case 116:
                            for (int k = 0; k < cannonMap[pos].Length; k++)
                            {
                                if (cannonMap[pos][k] != -1)
                                {
                                    extraAttack[cannonMap[pos][k]] += effectFactor / 100f;
                                }
                            }
                            break;
                        case 117:
                            energyPerAttack[pos] += effectFactor / 100f;
                            break;
                        case 118:
                            energyAllAttack[pos] += effectFactor / 100f;
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Generates a fresh map of cengNum rows into mapMessage and mapConnect, marks every point
    /// unvisited and draws it with initMap. Points are numbered row by row, and placing each row
    /// appends exactly one mapConnect entry per point of the previous row, so mapConnect[k] always
    /// belongs to point k. Every new point is reached by at least one edge.
    /// </summary>
    public void createMap()
    {
        mapMessage = new List<int[]>();
        mapConnect = new List<int[]>();

        //init variable
        allPointNum = 0;
        // The map spans y -550 to 550 and x -300 to 300.
        int gameHeight = 550;
        int gameWidth = 300;

        //create position message

        int[] cengDataHadle = new int[cengNum];
        // The plane starts on point 0.
        mapPlanePosition = 0;

        for (int i = 0; i < cengNum; i++)
        {
            int pointNum = 0;

            if (i == 0)
            {
                // Row 0 is the single start point, type -1, at the bottom centre.
                mapMessage.Add(new int[] { 0, -gameHeight, -1 });
                cengDataHadle[0] = 1;
                allPointNum++;
            }
            else if (i == cengNum - 1)
            {
                // The last row is the boss point at the top centre. Every point of the previous
                // row connects to it, and it gets no mapConnect entry of its own.
                mapMessage.Add(new int[] { 0, gameHeight, 0 });
                cengDataHadle[cengNum - 1] = 1;

                switch (cengDataHadle[i - 1])
                {
                    case 2:
                        mapConnect.Add(new int[] { allPointNum });
                        mapConnect.Add(new int[] { allPointNum });
                        break;
                    case 3:
                        mapConnect.Add(new int[] { allPointNum });
                        mapConnect.Add(new int[] { allPointNum });
                        mapConnect.Add(new int[] { allPointNum });
                        break;
                }

                allPointNum ++;
            }
            else
            {
                // Two or three points per middle row; the int maximum 4 is excluded.
                pointNum = Random.Range(2, 4);

                int[] cengData = new int[pointNum];

                for (int j=0;j< cengData.Length; j++)
                {
                    // Fixed rows: row 1 is all monsters, row 4 all elites and row 8 all repair.
                    // Other rows roll 0-99: 60 % monster, 20 % event (60-79), 10 % elite (80-89)
                    // and 10 % repair (90-99).
                    if(i==4)
                    {
                        cengData[j] = 1;//elite
                    }
                    else if(i == 8)
                    {
                        cengData[j] = 3;//repair
                    }
                    else if (i == 1)
                    {
                        cengData[j] = 2;//monster
                    }
                    else
                    {
                        int ramdData = Random.Range(0, 100);
                        if (ramdData < 60)
                        {
                            cengData[j] = 2;//monster
                        }
                        else if (ramdData >= 90)
                        {
                            cengData[j] = 3;//repair
                        }
                        else if (ramdData >= 80)
                        {
                            cengData[j] = 1;//elite
                        }
                        else
                        {
                            cengData[j] = 4;//event
                        }
                    }
                }

                if (pointNum == 2)
                {
                    cengDataHadle[i] = 2;
                    // Row height is -550 + 1100 / 9 * i with ±20 jitter. For row 1 that is about
                    // -428, so y is drawn from -447 to -408. Two points split the width, left of
                    // -50 and right of 50.
                    mapMessage.Add(new int[] { Random.Range(-gameWidth, -50), Random.Range((int)(-gameHeight + 2f * gameHeight / (cengNum - 1) * i - 20), (int)(-gameHeight + 2f * gameHeight / (cengNum - 1) * i + 20)), cengData[0] });
                    mapMessage.Add(new int[] { Random.Range(50, gameWidth), Random.Range((int)(-gameHeight + 2f * gameHeight / (cengNum - 1) * i - 20), (int)(-gameHeight + 2f * gameHeight / (cengNum - 1) * i + 20)), cengData[1] });

                    // Edges from the previous row, one entry per previous point. A single point
                    // reaches both new points, two points each go straight up, and with three
                    // points the middle one joins the left or right new point at random.
                    switch (cengDataHadle[i-1])
                    {
                        case 1:
                            mapConnect.Add(new int[] { allPointNum, allPointNum + 1 });
                            break;
                        case 2:
                            mapConnect.Add(new int[] { allPointNum });
                            mapConnect.Add(new int[] { allPointNum + 1 });
                            break;
                        case 3:
                            if (Random.Range(0, 100) >= 50)
                            {
                                mapConnect.Add(new int[] { allPointNum });
                                mapConnect.Add(new int[] { allPointNum });
                                mapConnect.Add(new int[] { allPointNum + 1 });
                            }
                            else
                            {
                                mapConnect.Add(new int[] { allPointNum });
                                mapConnect.Add(new int[] { allPointNum + 1 });
                                mapConnect.Add(new int[] { allPointNum + 1 });
                            }
                            break;
                    }

                    allPointNum += 2;
                }
                else if (pointNum == 3)
                {
                    cengDataHadle[i] = 3;
                    // Three points take the left, centre and right parts of the width.
                    mapMessage.Add(new int[] { Random.Range(-gameWidth, -160), Random.Range((int)(-gameHeight + 2f * gameHeight / (cengNum - 1) * i - 20), (int)(-gameHeight + 2f * gameHeight / (cengNum - 1) * i + 20)), cengData[0] });
                    mapMessage.Add(new int[] { Random.Range(-70, 70), Random.Range((int)(-gameHeight + 2f * gameHeight / (cengNum - 1) * i - 20), (int)(-gameHeight + 2f * gameHeight / (cengNum - 1) * i + 20)), cengData[1] });
                    mapMessage.Add(new int[] { Random.Range(160, gameWidth), Random.Range((int)(-gameHeight + 2f * gameHeight / (cengNum - 1) * i - 20), (int)(-gameHeight + 2f * gameHeight / (cengNum - 1) * i + 20)), cengData[2] });

                    // From one point all three new points are reachable. From two, one of them
                    // reaches two new points. From three, each goes straight up.
                    switch (cengDataHadle[i - 1])
                    {
                        case 1:
                            mapConnect.Add(new int[] { allPointNum, allPointNum + 1, allPointNum + 2 });
                            break;
                        case 2:
                            if (Random.Range(0, 100) >= 50)
                            {
                                mapConnect.Add(new int[] { allPointNum, allPointNum + 1 });
                                mapConnect.Add(new int[] { allPointNum + 2 });
                            }
                            else
                            {
                                mapConnect.Add(new int[] { allPointNum });
                                mapConnect.Add(new int[] { allPointNum + 1, allPointNum + 2 });
                            }
                            break;
                        case 3:
                            mapConnect.Add(new int[] { allPointNum });
                            mapConnect.Add(new int[] { allPointNum + 1 });
                            mapConnect.Add(new int[] { allPointNum + 2 });
                            break;
                    }
                    
                    allPointNum += 3;
                }
            }
        }

        // Every point starts clickable; initMap then disables point 0.
        mapPointInteractable = new bool[allPointNum];
        for (int i=0;i< allPointNum; i++)
        {
            mapPointInteractable[i] = true;
        }

        initMap();
    }

    /// <summary>
    /// Draws the map from mapMessage, mapConnect and mapPointInteractable: one button per point
    /// with a sprite by type, one line per edge, and disabled buttons for visited points. It ends
    /// with the plane on point 0, so a caller restoring a save moves the plane afterwards.
    /// </summary>
    public void initMap()
    {
        //clean map
        foreach (Transform child in mapPointFather)
        {
            Destroy(child.gameObject);
        }
        foreach (Transform child in mapLineFather)
        {
            Destroy(child.gameObject);
        }

        //create map
        mapPointNode = new List<GameObject>();

        for (int i = 0; i < allPointNum; i++)
        {
            GameObject go = tools.setAObject(tools.loadPrefab("mapPoint"), mapPointFather, new Vector2(mapMessage[i][0], mapMessage[i][1]));
            go.name = "mapPoint" + i;
            mapPointNode.Add(go);

            switch (mapMessage[i][2])
            {
                case -1:
                    go.transform.Find("image").GetComponent<Image>().sprite = tools.uiImage.GetSprite("house");
                    break;
                case 0://big boss
                    go.transform.localScale = new Vector2(2f, 2f);
                    go.transform.Find("image").GetComponent<Image>().sprite = tools.uiImage.GetSprite("boss");
                    break;
                case 1://elite
                    go.transform.localScale = new Vector2(1.5f, 1.5f);
                    go.transform.Find("image").GetComponent<Image>().sprite = tools.uiImage.GetSprite("elite");
                    break;
                case 2://monster
                    go.transform.Find("image").GetComponent<Image>().sprite = tools.uiImage.GetSprite("monster");
                    break;
                case 3://repair
                    go.transform.Find("image").GetComponent<Image>().sprite = tools.uiImage.GetSprite("spanner");
                    break;
                case 4://event
                    go.transform.Find("image").GetComponent<Image>().sprite = tools.uiImage.GetSprite("event");
                    break;
            }

            // A per-iteration copy, so each button reports its own point.
            int index = i;

            go.GetComponent<Button>().onClick.AddListener(delegate
            {
                pointMap(index);
            });

            // The last point is the boss and has no outgoing edges.
            if (i < allPointNum - 1)
            {
                for (int j = 0; j < mapConnect[i].Length; j++)
                {
                    // Each line sits at the midpoint of its edge, is rotated by atan2 of the
                    // difference, and is stretched along x by distance / 20, so points 100 apart
                    // give an x scale of 5.
                    GameObject mapline = tools.setAObject(tools.loadPrefab("mapLine"), mapLineFather, new Vector2((mapMessage[i][0] + mapMessage[mapConnect[i][j]][0]) / 2, (mapMessage[i][1] + mapMessage[mapConnect[i][j]][1]) / 2));

                    mapline.transform.eulerAngles = new Vector3(0f, 0f, Mathf.Atan2(mapMessage[i][1] - mapMessage[mapConnect[i][j]][1], mapMessage[i][0] - mapMessage[mapConnect[i][j]][0]) / Mathf.PI * 180);

                    mapline.transform.localScale = new Vector2(Vector2.Distance(new Vector2(mapMessage[i][0], mapMessage[i][1]), new Vector2(mapMessage[mapConnect[i][j]][0], mapMessage[mapConnect[i][j]][1]))/20, 1f);
                }
            }

            if(!mapPointInteractable[i])
            {
                go.GetComponent<Button>().interactable = false;
            }
        } 

        mapPlaneNode.GetComponent<RectTransform>().anchoredPosition = new Vector2(mapMessage[0][0], mapMessage[0][1] - 50);
        // A disabled button does not raise onClick, so the start point can never be chosen.
        mapPointNode[0].GetComponent<Button>().interactable = false;
    }

    /// <summary>
    /// Moves the plane to point index only if it is an edge from the current point; other clicks
    /// only play the click sound. The target is marked visited at once, cantTouchNode blocks input
    /// during the 1 s move, and doThings resolves the point afterwards.
    /// </summary>
    public void pointMap(int index)
    {
        tools.playAudio("click", false, sc.sfxVolume);

        bool canGo = false;

        for (int i = 0; i < mapConnect[mapPlanePosition].Length; i++)
        {
            if (index == mapConnect[mapPlanePosition][i])
            {
                canGo = true;
                break;
            }
        }

        if (canGo)
        {
            mapPlaneNode.transform.DOLocalMove(new Vector2(mapMessage[index][0], mapMessage[index][1] - 50), 1f);

            // Turns the plane to the atan2 angle of the move plus 90 degrees.
            mapPlaneNode.transform.eulerAngles = new Vector3(0f, 0f, Mathf.Atan2(mapMessage[mapPlanePosition][1] - mapMessage[index][1], mapMessage[mapPlanePosition][0] - mapMessage[index][0]) / Mathf.PI * 180 + 90);

            cantTouchNode.SetActive(true);

            mapPointInteractable[index] = false ;

            StartCoroutine(doThings(index));
        }
    }

    /// <summary>
    /// Runs after the 1 s move: one exp per step, then the new position and step count, then the
    /// screen for the point type. growStep rises at universeStepNum 5, 15, 25 and so on.
    /// </summary>
    IEnumerator doThings(int index)
    {
        yield return new WaitForSeconds(1);
        changeExp(1);
        cantTouchNode.SetActive(false);
        mapPlanePosition = index;
        universeStepNum++;

        if(universeStepNum%10==5)
        {
            growStep++;
        }

        mapPointNode[index].GetComponent<Button>().interactable = false;

        // Battle types pass straight through to nextBusiness as enemyTypeNow. The start point
        // needs no case, because no edge leads back to it.
        switch (mapMessage[index][2])
        {
            case 0:
                //enemy boss
                nextBusiness(0);
                break;
            case 1:
                //enemy Elite
                nextBusiness(1);
                break;
            case 2:
                //enemy monster
                nextBusiness(2);
                break;
            case 3:
                //repair
                openRepair();
                break;
            case 4:
                //event
                openEvent();
                break;
        }
    }

    /// <summary>
    /// Shows the next event from the shuffled pool and wires one button per answer. A click pays
    /// the answer's cost, applies its effect if the cost was met and the player is alive, and
    /// closes the panel. An unmet cost leaves the panel open.
    /// </summary>
    public void openEvent()
    {
        int eventId = eventPool[eventIndex];

        eventNode.SetActive(true);

        eventIndex++;

        // The cursor wraps to 0 after the last event and the shuffled order starts again.
        if (eventIndex >= eventPool.Count)
        {
            eventIndex = 0;
        }

        changeLight(false);

        eventNode.transform.Find("des").GetComponent<TextMeshProUGUI>().text = Tools.tools.getLocalString(tools.eventConfig[eventId].eventDes, null, null);

        Transform[] answerNode = new Transform[1];

        // One answer uses answer2 only, two use answer2 and answer3, and three use all three
        // slots.
        switch (tools.eventConfig[eventId].answerDes.Length)
        {
            case 1:
                answerNode = new Transform[1];
                answerNode[0] = eventNode.transform.Find("answer2");
                eventNode.transform.Find("answer1").gameObject.SetActive(false);
                eventNode.transform.Find("answer2").gameObject.SetActive(true);
                eventNode.transform.Find("answer3").gameObject.SetActive(false);
                break;
            case 2:
                answerNode = new Transform[2];
                answerNode[0] = eventNode.transform.Find("answer2");
                answerNode[1] = eventNode.transform.Find("answer3");
                eventNode.transform.Find("answer1").gameObject.SetActive(false);
                eventNode.transform.Find("answer2").gameObject.SetActive(true);
                eventNode.transform.Find("answer3").gameObject.SetActive(true);
                break;
            case 3:
                answerNode = new Transform[3];
                answerNode[0] = eventNode.transform.Find("answer1");
                answerNode[1] = eventNode.transform.Find("answer2");
                answerNode[2] = eventNode.transform.Find("answer3");
                eventNode.transform.Find("answer1").gameObject.SetActive(true);
                eventNode.transform.Find("answer2").gameObject.SetActive(true);
                eventNode.transform.Find("answer3").gameObject.SetActive(true);
                break;
        }

        for (int i = 0; i < answerNode.Length; i++)
        {
            // Text values: the raw cost and effect, and both as shares of max blood, so a cost of
            // 20 with 150 max blood shows 30.
            string[] answerData = new string[4];
            answerData[0] = tools.eventConfig[eventId].answerCost[i][1].ToString();
            answerData[1] = tools.eventConfig[eventId].answerEffect[i][1].ToString();
            answerData[2] = ((int)(tools.eventConfig[eventId].answerCost[i][1] / 100f * planeBloodMax)).ToString();
            answerData[3] = ((int)(tools.eventConfig[eventId].answerEffect[i][1] / 100f * planeBloodMax)).ToString();

            answerNode[i].GetComponentInChildren<TextMeshProUGUI>().text = Tools.tools.getLocalString(tools.eventConfig[eventId].answerDes[i], new string[] { "{0}", "{1}", "{life0}", "{life1}" }, answerData);

            // The answer buttons are reused for every event, so old listeners are removed first.
            answerNode[i].GetComponent<Button>().onClick.RemoveAllListeners();

            int ind = i;

            answerNode[i].GetComponent<Button>().onClick.AddListener(delegate
            {
                tools.playAudio("click", false, sc.sfxVolume);

                bool canDo = false;

                // Cost types: -1 is free. 0 takes coins and is refused with a tip when short. 1
                // deals that % of max blood as damage through changeBlood type 0. 2 lowers max
                // blood by that %. 3 takes coins, down to 0 at worst.
                switch (tools.eventConfig[eventId].answerCost[ind][0])
                {
                    case -1:
                        canDo = true;
                        break;
                    case 0:
                        if (changeCoin(0, tools.eventConfig[eventId].answerCost[ind][1]))
                        {
                            canDo = true;
                        }
                        break;
                    case 1:
                        if (changeBlood(0, (int)(tools.eventConfig[eventId].answerCost[ind][1] / 100f * planeBloodMax)))
                        {
                            canDo = true;
                        }
                        break;
                    case 2:
                        if (changeBlood(2, -(int)(tools.eventConfig[eventId].answerCost[ind][1] / 100f * planeBloodMax)))
                        {
                            canDo = true;
                        }
                        break;
                    case 3:
                        changeCoin(2, tools.eventConfig[eventId].answerCost[ind][1]);
                        canDo = true;
                        break;
                }

                // If the cost killed the player, the effect is skipped and the panel closes;
                // changeBlood has already started the death handling.
                if (planeBloodNow > 0)
                {
                    if (canDo)
                    {
                        // Effects: 0 coins, 9 random coins below the value, 11 raises max blood by
                        // that %, and 4 gives wing effect picks. The ticket cases grant ticket ids
                        // 3, 2, 7, a random id 0-8, 0 or 1. Coin and blood effects save here;
                        // reward effects save when the last entry of showReward is collected.
                        switch (tools.eventConfig[eventId].answerEffect[ind][0])
                        {
                            case 0:
                                changeCoin(1, tools.eventConfig[eventId].answerEffect[ind][1]);
                                saveBattleMessage();
                                break;
                            case 1:
                                showReward(ticketReward(3, tools.eventConfig[eventId].answerEffect[ind][1]));
                                break;
                            case 2:
                                showReward(ticketReward(2, tools.eventConfig[eventId].answerEffect[ind][1]));
                                break;
                            case 3:
                                showReward(ticketReward(7, tools.eventConfig[eventId].answerEffect[ind][1]));
                                break;
                            case 4:
                                List<int[]> array = new List<int[]>();
                                array.Add(new int[] { 1, tools.eventConfig[eventId].answerEffect[ind][1] });
                                showReward(array);
                                break;
                            case 5:
                                showReward(ticketReward(Random.Range(0, 9), tools.eventConfig[eventId].answerEffect[ind][1]));
                                break;
                            case 6:
                                showReward(ticketReward(0, tools.eventConfig[eventId].answerEffect[ind][1]));
                                break;
                            case 7:
                                showReward(ticketReward(1, tools.eventConfig[eventId].answerEffect[ind][1]));
                                break;
                            case 8:
                                break;
                            case 9:
                                // Random.Range excludes the maximum, so an effect value of 10
                                // gives 0 to 9 coins.
                                changeCoin(1, Random.Range(0, tools.eventConfig[eventId].answerEffect[ind][1]));
                                saveBattleMessage();
                                break;
                            case 10:
                                showReward(ticketReward(3, Random.Range(0, tools.eventConfig[eventId].answerEffect[ind][1])));
                                break;
                            case 11:
                                changeBlood(2, (int)(tools.eventConfig[eventId].answerEffect[ind][1] / 100f * planeBloodMax));
                                saveBattleMessage();
                                break;
                            default:
                                saveBattleMessage();
                                break;
                        }

                        eventNode.SetActive(false);
                        changeLight(true);
                    }
                }
                else
                {
                    eventNode.SetActive(false);
                    changeLight(true);
                }
            });
        }
    }

    /// <summary>
    /// Returns to the map. With giveReward it pays the passive end-of-fight bonuses and the node
    /// rewards. It always resets the modifiers, empties the pools, destroys fight objects, and
    /// refreshes or keeps the shop.
    /// </summary>
    public void showMap(bool giveReward)
    {
        tools.timeScaleBase = 1f;

        tools.loadBlack(delegate ()
        {
            dataMessageNode.SetActive(true);

            if (giveReward)
            {
                // battleEndHealth 0.1 heals 10 % of max blood.
                if (battleEndHealth > 0)
                {
                    changeBlood(1, (int)(battleEndHealth * planeBloodMax));
                }

                if (battleEndExp > 0)
                {
                    changeExp(battleEndExp);
                }

                if (battleEndCoin > 0)
                {
                    changeCoin(1, battleEndCoin);
                }
            }

            // Rebuilds the modifiers from the slots, dropping every buff added during the fight.
            renewHuaiEffect();

            tools.cleanBulletPool();
            tools.cleanManaBallPool();

            businessNode.SetActive(false);
            businessState = false;
            yokesNode.SetActive(false);
            fightNode.SetActive(false);
            mapNode.SetActive(true);

            //clean used bullet
            foreach (Transform child in selfBulletFather)
            {
                Destroy(child.gameObject);
            }

            foreach (Transform child in enemyBulletFather)
            {
                Destroy(child.gameObject);
            }

            foreach (Transform child in otherFather)
            {
                Destroy(child.gameObject);
            }

            // Wave enemies are destroyed here, and startFight builds new groups for the next
            // fight.
            for (int i = 0; i < commonGroupFather.Length; i++)
            {
                foreach (Transform child in commonGroupFather[i].transform)
                {
                    Destroy(child.gameObject);
                }
            }

            foreach (Transform child in extraGroup)
            {
                Destroy(child.gameObject);
            }

            foreach (Transform child in bossGroup)
            {
                Destroy(child.gameObject);
            }

            title.text = Tools.tools.getLocalString("title", new string[1] { "{0}" }, new string[1] { universeNum.ToString() });

            if (giveReward)
            {
                List<int[]> array = new List<int[]>();

                // Node rewards scale with growStep. At growStep 1 a boss gives 8 coins, one wing
                // effect pick, a random ticket 1-8 and ticket 0; an elite gives 6 coins and a
                // random ticket; a monster gives 4 coins.
                switch (enemyTypeNow)
                {
                    case 0:
                        array.Add(new int[] { 0, (growStep + 1) * 4 });
                        array.Add(new int[] { 1, 1 });
                        array.Add(new int[] { 2, Random.Range(1, 9) });
                        array.Add(new int[] { 2, 0 });
                        break;
                    case 1:
                        array.Add(new int[] { 0, (growStep + 1) * 3 });
                        array.Add(new int[] { 2, Random.Range(1, 9) });
                        break;
                    case 2:
                        array.Add(new int[] { 0, (growStep + 1) * 2 });
                        break;
                }

                showReward(array);
            }

            // A locked shop keeps its stock; otherwise the stock is rerolled for free.
            if (lockShopState)
            {
                initShop(false);
            }
            else
            {
                initShop(true);
            }
        }, null);
    }

    void hideYokeMessage(PointerEventData data)
    {
        yokeMessageNode.gameObject.SetActive(false);
    }

    /// <summary>
    /// Groups the distinct Huai ids on the plane by face and by colour and adds painted wings to
    /// the colour groups. For each kind it then draws the group nodes and derives skills: face
    /// groups become yokeHandSkill and colour groups become yokePassiveSkill.
    /// </summary>
    public void checkYoke()
    {
        faceYoke = new List<int[]>();
        colorYoke = new List<int[]>();

        for (int i=0;i<6;i++)
        {
            bool sameHead = false;

            // Only the first slot holding a given id counts, so two copies of one Huai add 1 to
            // their groups.
            for (int j = 0; j < i; j++)
            {
                if (planeHuai[i][0] == planeHuai[j][0])
                {
                    sameHead = true;
                    break;
                }
            }

            if(planeHuai[i][0]!=-1&&!sameHead)
            {
                bool faceSameOrder = false;

                for (int j = 0; j < faceYoke.Count; j++)
                {
                    if (tools.huaiConfig[planeHuai[i][0]].face == faceYoke[j][0])
                    {
                        faceSameOrder = true;
                        faceYoke[j][1]++;
                        break;
                    }
                }

                if (!faceSameOrder)
                {
                    faceYoke.Add(new int[] { tools.huaiConfig[planeHuai[i][0]].face,1 });
                }

                bool colorSameOrder = false;

                for (int j = 0; j < colorYoke.Count; j++)
                {
                    // Keys in colorYoke are added only when absent, so at most one entry matches
                    // even without a break.
                    if (tools.huaiConfig[planeHuai[i][0]].color == colorYoke[j][0])
                    {
                        colorSameOrder = true;

                        colorYoke[j][1]++;
                    }
                }

                if (!colorSameOrder)
                {
                    colorYoke.Add(new int[] { tools.huaiConfig[planeHuai[i][0]].color, 1 });
                }
            }
        }

        // Each painted wing counts as one member of its colour group, creating the group if
        // needed.
        for(int i=0;i<2;i++)
        {
            if(wingPainting[i]!=-1)
            {
                bool exist = false;

                for (int j=0;j<colorYoke.Count;j++)
                {
                    if(wingPainting[i]== colorYoke[j][0])
                    {
                        exist = true;
                        colorYoke[j][1]++;
                    }
                }

                if(!exist)
                {
                    colorYoke.Add(new int[] { wingPainting[i], 1 });
                }
            }
        }

        // Local function that lays out one kind of group on its nodes and rebuilds that kind's
        // skill list.
        void next(bool color,GameObject[] yokeNode,List<int[]> yokeArray)
        {
            int nodeCount = 0;
            if (yokeNode.Length == 0)
            {
                nodeCount = yokeNode.Length;
            }
            else
            {
                nodeCount = 12;
            }

            for (int i = 0; i < nodeCount; i++)
            {
                if (i < yokeArray.Count)
                {
                    yokeNode[i].SetActive(true);

                    string yokeName = "";

                    // Groups whose first threshold yokeNum[0] is 3 use the three-marker frame; all
                    // others use the two-marker frame.
                    if (tools.yokeConfig[yokeArray[i][0]].yokeNum[0] == 3)
                    {
                        yokeName = "yoke3x";
                        yokeNode[i].transform.Find("yoke2x").gameObject.SetActive(false);
                        yokeNode[i].transform.Find("yoke3x").gameObject.SetActive(true);
                    }
                    else
                    {
                        yokeName = "yoke2x";
                        yokeNode[i].transform.Find("yoke2x").gameObject.SetActive(true);
                        yokeNode[i].transform.Find("yoke3x").gameObject.SetActive(false);
                    }

                    // Display level is members / yokeNum[0], capped at yokeNum[1] / yokeNum[0]
                    // once members exceed yokeNum[1].
                    int level = yokeArray[i][1] / tools.yokeConfig[yokeArray[i][0]].yokeNum[0];
                    
                    if(yokeArray[i][1]>tools.yokeConfig[yokeArray[i][0]].yokeNum[1])
                    {
                        level = tools.yokeConfig[yokeArray[i][0]].yokeNum[1] / tools.yokeConfig[yokeArray[i][0]].yokeNum[0];
                    }

                    int ii = i;
                    // Triggers are cleared before adding, so a rebuild does not stack handlers.
                    // Pressing shows the info panel and releasing hides it.
                    EventTrigger et = yokeNode[i].GetComponent<EventTrigger>();
                    et.triggers.Clear();
                    EventTrigger.Entry entry = new EventTrigger.Entry();
                    entry.eventID = EventTriggerType.PointerDown;
                    entry.callback.AddListener((data) => {
                        yokeMessageNode.gameObject.SetActive(true);
                        
                        float xx = 0f;

                        float yy = 0f;

                        // The panel opens toward the screen centre: to the right of nodes on the
                        // left half and to the left otherwise, hanging below the node.
                        if (yokeNode[ii].transform.position.x < Screen.width / 2)
                        {
                            xx = yokeNode[ii].transform.position.x + yokeMessageNode.GetComponent<RectTransform>().rect.width / 2;
                        }
                        else
                        {
                            xx = yokeNode[ii].transform.position.x - yokeMessageNode.GetComponent<RectTransform>().rect.width / 2;
                        }
                        yy = yokeNode[ii].transform.position.y - yokeMessageNode.GetComponent<RectTransform>().rect.height / 2;

                        yokeMessageNode.position = new Vector2(xx, yy);

                        yokeMessageNode.Find("name").GetComponent<TextMeshProUGUI>().text = Tools.tools.getLocalString(tools.yokeConfig[yokeArray[ii][0]].name, null, null);

                        string numData = Tools.tools.getYokeDes(yokeArray[ii][0], level, false)[0];
                        string effectData = Tools.tools.getYokeDes(yokeArray[ii][0], level, false)[1];
                        string cdData = Tools.tools.getYokeDes(yokeArray[ii][0], level, false)[2];

                        yokeMessageNode.Find("num").GetComponent<Text>().text = numData;

                        yokeMessageNode.Find("have").GetComponent<TextMeshProUGUI>().text = Tools.tools.getLocalString("haveYokeNum", new string[] { "{0}" }, new string[] { yokeArray[ii][1].ToString() });

                        yokeMessageNode.Find("des").GetComponent<TextMeshProUGUI>().text = Tools.tools.getLocalString(tools.yokeConfig[yokeArray[ii][0]].des, new string[] { "{0}", "{1}" }, new string[] { effectData, cdData });
                    });
                    et.triggers.Add(entry);

                    EventTrigger et2 = yokeNode[i].GetComponent<EventTrigger>();
                    EventTrigger.Entry entry2 = new EventTrigger.Entry();
                    entry2.eventID = EventTriggerType.PointerUp;
                    entry2.callback.AddListener((data) => {
                        hideYokeMessage((PointerEventData)data);
                    });
                    et2.triggers.Add(entry2);

                    int markerIndex = 0;

                    foreach (Transform child in yokeNode[i].transform.Find(yokeName))
                    {
                        // Markers past yokeNum[1] are hidden. The rest are drawn faint, and the
                        // first member-count of them dark.
                        if (markerIndex< tools.yokeConfig[yokeArray[i][0]].yokeNum[1])
                        {
                           yokeNode[i].transform.Find(yokeName + "/" + yokeName + "_" + (markerIndex + 1)).gameObject.SetActive(true);

                            yokeNode[i].transform.Find(yokeName + "/" + yokeName + "_" + (markerIndex + 1)).GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.3f);

                            if (markerIndex < yokeArray[i][1])
                            {
                                yokeNode[i].transform.Find(yokeName + "/" + yokeName + "_" + (markerIndex + 1)).GetComponent<Image>().color = new Color(0f, 0f, 0f, 1f);
                            }
                        }
                        else
                        {
                            yokeNode[i].transform.Find(yokeName + "/" + yokeName + "_" + (markerIndex + 1)).gameObject.SetActive(false);
                        }
                        markerIndex ++;
                    }

                    if (color)
                    {
                        yokeNode[i].transform.Find("image").gameObject.SetActive(false);
                        yokeNode[i].transform.Find("back").GetComponent<Image>().color = tools.getColor(yokeArray[i][0]);
                    }
                    else
                    {
                        yokeNode[i].transform.Find("back").GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
                        yokeNode[i].transform.Find("image").gameObject.SetActive(true);
                        yokeNode[i].transform.Find("image").GetComponent<Image>().sprite = tools.faceImage.GetSprite(yokeArray[i][0].ToString());
                    }
                }
                else
                {
                    yokeNode[i].SetActive(false);
                }
            }

            if (color)
            {
                yokePassiveSkill = new List<int[]>();
            }
            else
            {
                yokeHandSkill = new List<int[]>();
            }

            for (int i = 0; i < yokeArray.Count; i++)
            {
                int index = 0;

                int num = yokeArray[i][1];

                // The tier counts how many thresholds the members pass in turn, at most 2. With
                // yokeNum {2, 2}, 3 members pass the first (1 left) but not the second, giving
                // tier 1; 4 members give tier 2; 1 member gives tier 0 and no skill.
                while (num >= tools.yokeConfig[yokeArray[i][0]].yokeNum[index])
                {
                    num -= tools.yokeConfig[yokeArray[i][0]].yokeNum[index];
                    index++;
                    if (index == 2)
                    {
                        break;
                    }
                }

                if (index > 0)
                {
                    if(color)
                    {
                        // The stored skill value is effect[0] of the group's config entry,
                        // together with the tier.
                        yokePassiveSkill.Add(new int[] { tools.yokeConfig[yokeArray[i][0]].effect[0], index });
                    }
                    else
                    {
                        yokeHandSkill.Add(new int[] { tools.yokeConfig[yokeArray[i][0]].effect[0], index });
                    }
                }
            }
        }

        // Faces feed hand skills and colours feed passive skills; each call resets only its own
        // list.
        next(false,faceYokeNode,faceYoke);
        next(true, colorYokeNode,colorYoke);

        renewWingAttackText();
    }

    public void renewWingAttackText()
    {
        // Both wing labels show the same wing attack.
        string attackData = fightPlane.getWingAttack().ToString();
        wingAttackText[0].text = wingAttackText[1].text = attackData;
    }

    /// <summary>
    /// Opens the shop for a node fight of the given type (0 boss, 1 elite, 2 monster). The
    /// follow-up delegate triggers the matching guide step.
    /// </summary>
    public void nextBusiness(int type)
    {
        tools.loadBlack(delegate ()
        {
            businessNode.SetActive(true);
            businessState = true;
            yokesNode.SetActive(true);

            mapNode.SetActive(false);
            enemyTypeNow = type;

            // lockShop toggles, so arriving with the lock on switches it off and swaps the icons.
            // The stock kept by showMap's initShop(false) is still what is shown.
            if (lockShopState)
            {
                lockShop();
            }
        },delegate ()
        {
            if (sc.guideStep == 0)
            {
                tools.goGuide(9);
            }
            if(sc.guideStep == 2)
            {
                tools.goGuide(100);
            }
        });
    }

    /// <summary>
    /// Fills the five shop slots. re true rolls new stock and re false redisplays shopHuai; then
    /// items matching owned Huai are marked.
    /// </summary>
    public void initShop(bool re)
    {
        for (int i = 0; i < 5; i++)
        {
            shopNode[i].SetActive(true);

            huaiMeta huai = new huaiMeta();

            int order = 0;

            int id = -1;

            if(!re)
            {
                id = shopHuai[i];
            }
            else
            {
                // Quality comes from the renewRatio row for the current level, as in the worked
                // example at renewRatio.
                int quality = 0;

                int randomId = Random.Range(0, 100);

                for (int j = 0; j < 5; j++)
                {
                    if (randomId < renewRatio[level - 1][j])
                    {
                        quality = j;
                        break;
                    }
                    else
                    {
                        randomId -= renewRatio[level - 1][j];
                    }
                }

                // Draws random config entries until one has that quality, is unlocked for
                // sc.stepNumHigh, and is not already owned at level 3. The loop only ends on a
                // match, so each reachable quality needs such an entry.
                do
                {
                    huai = tools.huaiConfig[Random.Range(0, tools.huaiConfig.Count)];
                } while (huai.quality != quality || sc.stepNumHigh<huai.unlock || is3Star(huai.id));

                id = huai.id;
            }

            // Slots 3 and 4 stay locked (-2, shown with unlock step 3 or 6) until sc.stepNumHigh
            // reaches that step, replacing any rolled id.
            if (i == 3)
            {
                order = 3;

                if (sc.stepNumHigh < 3)
                {
                    id = -2;
                }
            }
            else if (i == 4)
            {
                order = 6;

                if (sc.stepNumHigh < 6)
                {
                    id = -2;
                }
            }

            // During guide step 0, slot 0 always offers id 12.
            if(sc.guideStep==0)
            {
                if(i==0)
                {
                    id = 12;
                }
            }

            // -1 hides the slot; -2 shows the locked face without a price or name.
            if (id == -1)
            {
                shopNode[i].GetComponent<headControl>().initHead(-1, 2, 1, i, this, null, 0);
                shopNode[i].SetActive(false);
                shopPriceNode[i].SetActive(false);
                shopHuaiName[i].gameObject.SetActive(false);
            }
            else if (id == -2)
            {
                shopNode[i].GetComponent<headControl>().initHead(-2, 2, 1, i, this, null, order);
                shopPriceNode[i].SetActive(false);
                shopHuaiName[i].gameObject.SetActive(false);
            }
            else
            {
                shopNode[i].GetComponent<headControl>().initHead(id, 2, 1, i, this, null, 0);
                shopPriceNode[i].SetActive(true);
                shopHuaiName[i].gameObject.SetActive(true);

                // Price is quality + 1 coins.
                shopHuaiPrice[i] = tools.huaiConfig[id].quality + 1;

                shopPriceText[i].text = shopHuaiPrice[i].ToString();
                shopHuaiName[i].text = Tools.tools.getLocalString(tools.huaiConfig[id].huaiName, null, null);
            }

            shopHuai[i] = id;
        }

        changeShopMatch();
    }

    /// <summary>
    /// Restarts the pulse on every shop slot whose id matches a Huai on the plane or in the rest
    /// slots, and stops it on the others. Empty slots are excluded from the match, so sold slots
    /// (-1) never pulse.
    /// </summary>
    public void changeShopMatch()
    {
        for (int i=0;i< 5; i++)
        {
            shopNode[i].transform.localScale = new Vector2(1, 1);

            shopHuaiSeq[i].Kill();

            bool sameHead = false;

            for (int j=0;j< planeHuai.Length; j++)
            {
                if (shopHuai[i] == planeHuai[j][0] && planeHuai[j][0] != -1)
                {
                    sameHead = true;
                    break;
                }
            }

            for (int j = 0; j < restHuai.Length; j++)
            {
                if (shopHuai[i] == restHuai[j][0] && restHuai[j][0] != -1)
                {
                    sameHead = true;
                    break;
                }
            }

            if(sameHead)
            {
                shopHuaiSeq[i] = DOTween.Sequence();
                shopHuaiSeq[i].Append(shopNode[i].transform.DOScale(new Vector2(1.2f, 1.2f), 0.5f)).Append(shopNode[i].transform.DOScale(new Vector2(1f, 1f), 0.5f)).SetLoops(-1);
                shopHuaiSeq[i].Play();
            }
        }
    }

    /// <summary>
    /// Toggles lockShopState and swaps the lock and unlock icons.
    /// </summary>
    public void lockShop()
    {
        tools.playAudio("click", false, sc.sfxVolume);
        if (lockShopState)
        {
            lockShopState = false;
            lockImage.SetActive(false);
            unlockImage.SetActive(true);
        }
        else
        {
            lockShopState = true;
            lockImage.SetActive(true);
            unlockImage.SetActive(false);
        }
    }

    /// <summary>
    /// Buys shop item index. With a free rest slot, the item is paid for, placed there at level 1
    /// and merged if possible. With every rest slot taken, it is bought only if it completes a
    /// merge with two owned copies, using the shop node as the third member.
    /// </summary>
    public void buyAHuai(int index)
    {
        tools.playAudio("click", false, sc.sfxVolume);
        if (shopHuai[index] == -2)
        {
            return;
        }
        bool isMoved = false;

        for (int i = 0; i < 5; i++)
        {
            if (restHuai[i][0] == -1)
            {
                isMoved = true;
                // If a free slot exists but coins are short, changeCoin shows the tip and the loop
                // stops without buying.
                if (changeCoin(0, shopHuaiPrice[index]))
                {
                    tools.playAudio("getArmor", false, sc.sfxVolume);
                    shopNode[index].SetActive(false);
                    shopPriceNode[index].SetActive(false);
                    shopHuaiName[index].gameObject.SetActive(false);
                    // Kind 1 is the rest slot kind; the item arrives at level 1.
                    restNode[i].GetComponent<headControl>().initHead(shopHuai[index], 1, 1, i, this);
                    renewPRData();
                    // renewPRData has just put the new Huai into restHuai, so it counts toward the
                    // merge.
                    combineHuai(shopHuai[index], 1);
                    shopHuai[index] = -1;
                    changeShopMatch();
                }
                break;
            }
        }

        // The price check comes first, so a merge cannot start before the purchase is affordable.
        if (!isMoved && shopHuaiPrice[index] <= coinNum)
        {
            if (combineHuai(shopHuai[index], 1, shopNode[index]))
            {
                changeCoin(0, shopHuaiPrice[index]);
                tools.playAudio("getArmor", false, sc.sfxVolume);
                shopNode[index].SetActive(false);
                shopPriceNode[index].SetActive(false);
                shopHuaiName[index].gameObject.SetActive(false);
                shopHuai[index] = -1;
                changeShopMatch();
            }
            else
            {
                // No merge is possible and there is no room, so the noEmpty tip is shown.
                tools.showSmallTips("noEmpty");
            }
        }
    }

    /// <summary>
    /// Merges three copies of id at a level below 3 into one copy of the next level. Members are
    /// collected in order: sn if given, then rest slots, then plane slots. The third member keeps
    /// the upgraded Huai and the first two are emptied. Returns true as soon as a merge starts,
    /// before it completes.
    /// </summary>
    public bool combineHuai(int id, int level, GameObject sn = null)
    {
        bool result = false;

        List<GameObject> tri = new List<GameObject>();

        if (sn != null)
        {
            tri.Add(sn);
        }

        for (int i = 0; i < restHuai.Length; i++)
        {
            // Level 3 copies are never collected, so 3 is the cap.
            if (restHuai[i][0] == id && restHuai[i][1] == level && restHuai[i][1] != 3)
            {
                tri.Add(restNode[i]);
            }

            if (tri.Count == 3)
            {
                combine();
                break;
            }
        }

        // Plane slots are searched only if the rest slots did not complete a set.
        if (tri.Count != 3)
        {
            for (int i = 0; i < planeHuai.Length; i++)
            {
                if (planeHuai[i][0] == id && planeHuai[i][1] == level && planeHuai[i][1] != 3)
                {
                    tri.Add(planeHuaiNode[i]);
                }

                if (tri.Count == 3)
                {
                    combine();
                    break;
                }
            }
        }

        // The first two members slide onto the third over 0.2 s.
        void combine()
        {
            result = true;

            Vector2[] oldPos = new Vector2[2];

            for (int i = 0; i < 2; i++)
            {
                oldPos[i] = tri[i].transform.position;
                tri[i].transform.DOMove(tri[2].transform.position, 0.2f);
            }

            StartCoroutine(finishCombine(oldPos));
        }

        // After the slide, the first two return to their places emptied and the third goes up one
        // level. The arrays are refreshed and the merge is tried again at the new level, so three
        // level-1 copies plus two level-2 copies end as one level 3.
        IEnumerator finishCombine(Vector2[] oldPos)
        {
            yield return new WaitForSeconds(0.2f);

            for (int i = 0; i < 2; i++)
            {
                tri[i].transform.position = oldPos[i];
                tri[i].GetComponent<headControl>().initHead(-1, tri[i].GetComponent<headControl>().type, -1, tri[i].GetComponent<headControl>().index, this);
            }

            tri[2].GetComponent<headControl>().initHead(tri[2].GetComponent<headControl>().id, tri[2].GetComponent<headControl>().type, tri[2].GetComponent<headControl>().level + 1, tri[2].GetComponent<headControl>().index, this);

            renewPRData();

            combineHuai(tri[2].GetComponent<headControl>().id, tri[2].GetComponent<headControl>().level);
        }

        return result;
    }

    /// <summary>
    /// Type 0 spends only if affordable, returns true on success and shows a tip otherwise. Type 1
    /// adds with a sound. Type 2 spends down to 0 at worst. Types 1 and 2 always return false, so
    /// only type 0's result carries meaning.
    /// </summary>
    public bool changeCoin(int type,int num)
    {
        switch(type)
        {
            case 0:
                if (coinNum >= num)
                {
                    coinNum -= num;
                    coinNumText.text = coinNum.ToString();
                    return true;
                }
                else
                {
                    tools.showSmallTips("noMoney");
                    return false;
                }
            case 1:
                coinNum += num;
                coinNumText.text = coinNum.ToString();
                tools.playAudio("gold", false, sc.sfxVolume);
                return false;
            case 2:
                if(coinNum>=num)
                {
                    coinNum -= num;
                }
                else
                {
                    coinNum = 0;
                }
                coinNumText.text = coinNum.ToString();
                return false;
            default:
                return false;
        }
    }

    public void handRenewShop()
    {
        // Manual reroll for renewShopPrice coins. It rerolls even while the shop is locked.
        tools.playAudio("click", false, sc.sfxVolume);
        if(changeCoin(0, renewShopPrice))
        {
            initShop(true);
        }
    }

    /// <summary>
    /// Adds exp and levels up while enough remains. From level 1 with 0 exp, 9 exp leaves 7 at
    /// level 2, then 3 at level 3, shown as LV3(3/8). Nothing changes once level is 6.
    /// </summary>
    public void changeExp(int num)
    {
        if(level<6)
        {
            string stepData = "";

            expNow += num;

            while (level != 6 && expNow >= levelStep[level - 1])
            {
                expNow -= levelStep[level - 1];
                level++;
            }

            // On reaching 6, any leftover exp stays in expNow but is no longer shown.
            if (level >= 6)
            {
                level = 6;
                stepData = "MAX";
            }
            else
            {
                stepData = expNow + "/" + levelStep[level - 1];
            }

            levelText.text = "LV" + level + "(" + stepData + ")";
        }
    }

    public void buyExp()
    {
        tools.playAudio("click", false, sc.sfxVolume);
        // 4 coins buy 4 exp; at level 6 a tip is shown instead.
        if (level<6)
        {
            if (changeCoin(0, 4))
            {
                changeExp(4);
            }
        }
        else
        {
            tools.showSmallTips("maxLevel");
        }
    }

    /// <summary>
    /// Changes blood and handles death. Type 0 deals num damage reduced by damageReduceRatio (0.25
    /// turns 20 into 15) and returns false at once if already dead. Type 1 heals num, or fully for
    /// -1. Type 2 changes max blood by num and lowers current blood to match. Reaching exactly 0
    /// ends the run or offers an ad revive.
    /// </summary>
    public bool changeBlood(int type, int num,GameObject ori=null)
    {
        bool back = true;

        switch (type)
        {
            case 0:
                if (planeBloodNow <= 0)
                {
                    return false;
                }
                num = (int)(num * (1- damageReduceRatio));
                planeBloodNow -= num;
                tools.playAudio("hit", false, sc.sfxVolume);
                // The second test on ori is Unity's object check, so a destroyed enemy counts as
                // missing. A lifesteal bullet heals the enemy by max blood times bulletSuckBlood.
                // If the player survived the hit, the same amount is dealt again through a
                // recursive call that applies the damage reduction again.
                if (ori != null && ori && ori.GetComponent<enemyControl>() && ori.GetComponent<enemyControl>().bulletSuckBlood > 0)
                {
                    int rateNum = (int)(planeBloodMax * ori.GetComponent<enemyControl>().bulletSuckBlood);
                    ori.GetComponent<enemyControl>().changeBlood(1, rateNum);
                    if (planeBloodNow > 0)
                    {
                        return changeBlood(0, rateNum);
                    }
                }
                if (planeBloodNow <= 0)
                {
                    planeBloodNow = 0;
                }

                break;
            case 1:
                if(num==-1)
                {
                    planeBloodNow = planeBloodMax;
                }
                else
                {
                    planeBloodNow += num;
                    if (planeBloodNow >= planeBloodMax)
                    {
                        planeBloodNow = planeBloodMax;
                    }
                }

                break;
            case 2:
                planeBloodMax += num;
                if (planeBloodNow >= planeBloodMax)
                {
                    planeBloodNow = planeBloodMax;
                }
                break;
        }

        bloodFText.text = planeBloodNow + "/" + planeBloodMax;
        bloodFBar.fillAmount = (float)planeBloodNow / planeBloodMax;

        // Death. Off Windows, the first death pauses and offers an ad revive to half blood.
        // Refusing, a second death, or any death on Windows ends the run as a loss after 2 s.
        // haveAdsReborn is saved at once, so reloading the run does not offer the revive again.
        if (planeBloodNow == 0)
        {
            shakeCamera(1f, 10f, 10);

            if (Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.WindowsPlayer)
            {
                if (haveAdsReborn == false)
                {
                    onDragState = false;
                    tools.pauseGame(1);
                    GameObject go2 = null;
                    go2 = tools.setADialog("deadAds", "yes", "no", delegate ()
                    {
                        sc.playAds(delegate ()
                        {
                            changeBlood(1, (int)(planeBloodMax * 0.5f));
                            haveAdsReborn = true;
                            ES3.Save("haveAdsReborn", haveAdsReborn, sc.settings);
                            Destroy(go2);
                            tools.pauseGame(-1);
                        });
                    }, delegate ()
                    {
                        // cancel
                        haveAdsReborn = true;
                        ES3.Save("haveAdsReborn", haveAdsReborn, sc.settings);
                        Destroy(go2);
                        tools.pauseGame(-1);

                        fightState = false;
                        back = false;
                        endGame(false, 2);
                    }, false);
                }
                else
                {
                    fightState = false;
                    back = false;
                    endGame(false, 2);
                }
            }
            else
            {
                fightState = false;
                back = false;
                endGame(false, 2);
            }
        }

        return back;
    }

    /// <summary>
    /// true raises the counter and false lowers it, never below 0. The four header texts are white
    /// at 0 and black otherwise.
    /// </summary>
    public void changeLight(bool light)
    {
        if(light)
        {
            lightCount++;
        }
        else
        {
            lightCount--;

            if(lightCount<0)
            {
                lightCount = 0;
            }
        }

        if(lightCount==0)
        {
            title.color = coinNumText.color = levelText.color = bloodFText.color = new Color(1f, 1f, 1f, 1f);
        }
        else
        {
            title.color = coinNumText.color = levelText.color = bloodFText.color = new Color(0f, 0f, 0f, 1f);
        }
    }

    /// <summary>
    /// Shows reward entries one at a time; clicking the panel grants the current entry and moves to
    /// the next. The forms are {0, coins}, {1, n} for n random wing effects, and {2, id, id, ...}
    /// for tickets. After the last entry, a boss node starts the next universe with a new map;
    /// other nodes just save.
    /// </summary>
    public void showReward(List<int[]> array)
    {
        foreach (Transform child in rewardNode.transform.Find("back/father"))
        {
            Destroy(child.gameObject);
        }

        List<GameObject> rewardGameObject = new List<GameObject>();

        int ind = 0;

        // Local function that shows entry ind. It replaces the panel's listener, so only the
        // current entry can be granted.
        void next()
        {
            rewardNode.SetActive(true);

            rewardNode.GetComponent<Button>().onClick.RemoveAllListeners();

            switch (array[ind][0])
            {
                case 0:
                    GameObject go0 = tools.setAObject(tools.loadPrefab("rewardCoin"), rewardNode.transform.Find("back/father"), new Vector2(-77, -50));
                    go0.transform.Find("num").GetComponent<Text>().text = array[ind][1].ToString();

                    rewardNode.GetComponent<Button>().onClick.AddListener(delegate
                    {
                        tools.playAudio("click", false, sc.sfxVolume);
                        changeCoin(1, array[ind][1]);
                        doOver();
                    });

                    rewardGameObject.Add(go0);
                    break;
                case 1:
                    int[] tyep = new int[array[ind][1]];

                    for (int i=0;i< array[ind][1]; i++)
                    {
                        // Types 2, 3 and 4 are redrawn once their totals reach 4. Types 0 and 1
                        // are never capped, so the redraw loop ends.
                        tyep[i] = Random.Range(0, wingEffectNum);

                        if ((tyep[i] == 2 && wingDoubleNum >= 4) || (tyep[i] == 3 && wingContineNum >= 4) || (tyep[i] == 4 && wingExtraNum >= 4))
                        {
                            i--;
                        }
                        else
                        {
                            // n items are centred 210 apart: for 3 items, x = -210, 0 and 210.
                            GameObject go1 = tools.setAObject(tools.loadPrefab("rewardWingEffect"), rewardNode.transform.Find("back/father"), new Vector2(-105 * (array[ind][1]-1) + 210 * i, -65));
                            go1.transform.Find("image").GetComponent<Image>().sprite = tools.uiImage.GetSprite("wingEffect" + tyep[i]);
                            go1.transform.Find("name").GetComponent<TextMeshProUGUI>().text = tools.getLocalString("wingEffectName" + tyep[i]);
                            go1.transform.Find("des").GetComponent<TextMeshProUGUI>().text = tools.getLocalString("wingEffectDes" + tyep[i], new string[1] { "{0}" }, new string[1] { wingEffectPer[tyep[i]].ToString() });

                            rewardGameObject.Add(go1);
                        }
                    }

                    rewardNode.GetComponent<Button>().onClick.AddListener(delegate
                    {
                        tools.playAudio("click", false, sc.sfxVolume);
                        for (int i = 0; i < array[ind][1]; i++)
                        {
                            getWingEffect(tyep[i], false);
                        }

                        doOver();
                    });
                    break;
                case 2:
                    Debug.Log("array.Count:" + array[ind].Length);
                    // Index 0 is the entry type, so tickets start at index 1 and the layout uses
                    // Length - 2 to centre them.
                    for(int i=1;i<array[ind].Length;i++)
                    {
                        GameObject go2 = tools.setAObject(tools.loadPrefab("rewardWingEffect"), rewardNode.transform.Find("back/father"), new Vector2(-105 * (array[ind].Length - 2) + 210 * (i-1), -65));
                        go2.transform.Find("image").GetComponent<Image>().sprite = tools.uiImage.GetSprite("ticket" + array[ind][i]);
                        go2.transform.Find("name").GetComponent<TextMeshProUGUI>().text = tools.getLocalString("ticketName" + array[ind][i]);
                        go2.transform.Find("des").GetComponent<TextMeshProUGUI>().text = tools.getLocalString("ticketDes" + array[ind][i]);

                        rewardGameObject.Add(go2);
                    }


                    rewardNode.GetComponent<Button>().onClick.AddListener(delegate
                    {
                        tools.playAudio("click", false, sc.sfxVolume);
                        for (int i = 1; i < array[ind].Length; i++)
                        {
                            changeTicket(1, array[ind][i]);
                        }
                        doOver();
                    });
                    break;
            }

            // Advances, removes the items, and collapses the panel to zero height for the next
            // pop-in tween.
            void doOver()
            {
                ind++;

                for (int j = 0; j < rewardGameObject.Count; j++)
                {
                    Destroy(rewardGameObject[j]);
                }

                rewardGameObject = new List<GameObject>();

                rewardNode.transform.Find("back").localScale = new Vector3(1, 0, 1);

                if (ind < array.Count)
                {
                    next();
                }
                else
                {
                    rewardNode.SetActive(false);

                    // Boss cleared: the next universe gets one more enemy per wave group, growStep
                    // rises by 4, blood is fully healed, and a new map is generated and saved.
                    if (enemyTypeNow == 0)//boss
                    {
                        tools.loadBlack(delegate ()
                        {
                            universeNum++;
                            commonGroupEnemyNum++;
                            universeStepNum++;
                            growStep+=4;
                            changeBlood(1, planeBloodMax);
                            createMap();
                            title.text = Tools.tools.getLocalString("title", new string[1] { "{0}" }, new string[1] { universeNum.ToString() });
                            saveBattleMessage();
                        }, null);
                    }
                    else
                    {
                        saveBattleMessage();
                    }

                    // Reset after the last entry, so later reward panels do not repeat the boss
                    // step.
                    enemyTypeNow = -1;
                }
            }

            rewardNode.transform.Find("back").DOScaleY(1f, 0.3f);
        }

        next();
    }

    /// <summary>
    /// In paint mode, with sale and copy mode both off, opens the colour palette for wing index,
    /// asking first if the wing is already painted. Otherwise it shows the wing effect list.
    /// </summary>
    public void wingButton(int index)
    {
        tools.playAudio("click", false, sc.sfxVolume);
        if (changeWingColorState&&!copyState&&!saleOriState)
        {
            if (wingPainting[index] == -1)
            {
                showPainting();
            }
            else
            {
                tools.setADialog("askPainting", "yes", "no", delegate ()
                {
                    showPainting();
                }, delegate ()
                {
                    // cancel
                }, true);
            }
        }
        else
        {
            showWingEffect();
        }

        // Thirteen colour buttons. Picking one paints the wing, spends one paint ticket (id 0),
        // rebuilds the groups because painted wings count toward colour groups, and leaves paint
        // mode.
        void showPainting()
        {
            paintingNode.SetActive(true);

            for (int i = 0; i < 13; i++)
            {
                paintingNode.transform.Find("color" + i).GetComponent<Button>().onClick.RemoveAllListeners();
                paintingNode.transform.Find("color" + i).GetComponent<Image>().color = tools.getColor(i);

                int ind = i;

                paintingNode.transform.Find("color" + i).GetComponent<Button>().onClick.AddListener(delegate
                {
                    tools.playAudio("click", false, sc.sfxVolume);
                    wingPainting[index] = ind;

                    yokeWing[index].GetComponent<Image>().color = tools.getColor(ind);

                    changeTicket(0, 0);

                    checkYoke();
                    closePainting();
                    changeLight(true);
                });

                paintingNode.transform.Find("cancel").GetComponent<Button>().onClick.RemoveAllListeners();

                paintingNode.transform.Find("cancel").GetComponent<Button>().onClick.AddListener(delegate
                {
                    tools.playAudio("click", false, sc.sfxVolume);
                    paintingNode.SetActive(false);
                });
            }
        }
    }

    /// <summary>
    /// Lists wing effects in a three-column grid, only while the shop is up. Item i sits at x =
    /// -205 + 205 * (i % 3) and y = 5 - 265 * (i / 3). The description value is the per-stack value
    /// times the stacks, so two attack stacks read 100.
    /// </summary>
    public void showWingEffect()
    {
        if(businessState)
        {
            wingEffectNode.SetActive(true);

            foreach (Transform child in wingEffectNode.transform.Find("scroll/view/content"))
            {
                Destroy(child.gameObject);
            }

            for (int i = 0; i < wingEffect.Count; i++)
            {
                GameObject go1 = tools.setAObject(tools.loadPrefab("rewardWingEffect"), wingEffectNode.transform.Find("scroll/view/content"), new Vector2(-205 + 205 * (i%3), 5-265*(i/3)));
                go1.transform.Find("image").GetComponent<Image>().sprite = tools.uiImage.GetSprite("wingEffect" + wingEffect[i][0]);
                go1.transform.Find("name").GetComponent<TextMeshProUGUI>().text = tools.getLocalString("wingEffectName" + wingEffect[i][0]);
                go1.transform.Find("des").GetComponent<TextMeshProUGUI>().text = tools.getLocalString("wingEffectDes" + wingEffect[i][0], new string[1] { "{0}" }, new string[1] { (wingEffectPer[wingEffect[i][0]] * wingEffect[i][1]).ToString() });
                go1.transform.Find("cost").gameObject.SetActive(true);
                go1.transform.Find("cost/costNum").GetComponent<TextMeshProUGUI>().text = wingEffect[i][1].ToString();
            }
        }
    }

    public void closeWingEffect()
    {
        tools.playAudio("click", false, sc.sfxVolume);
        wingEffectNode.SetActive(false);
    }

    /// <summary>
    /// Opens the bag on tab type: 0 groups, 1 wing effects, 2 tickets. Item lists are rebuilt only
    /// when the bag opens; switching tabs only toggles views, titles and the enlarged tab.
    /// </summary>
    public void showBag(int type)
    {
        tools.playAudio("click", false, sc.sfxVolume);
        changeLight(false);

        if (!bagNode.activeInHierarchy)
        {
            bagNode.SetActive(true);

            // The group display is shrunk and raised while the bag is open; closeBag restores
            // both.
            yokesNode.transform.localScale = new Vector2(0.9f, 0.9f);

            yokesNode.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 70);

            foreach (Transform child in bagNode.transform.Find("scroll/view/content/wing"))
            {
                Destroy(child.gameObject);
            }

            foreach (Transform child in bagNode.transform.Find("scroll/view/content/ticket"))
            {
                Destroy(child.gameObject);
            }

            bagNode.transform.Find("scroll/view/content/wing").gameObject.SetActive(false);
            bagNode.transform.Find("scroll/view/content/ticket").gameObject.SetActive(false);

            for (int i = 0; i < wingEffect.Count; i++)
            {
                GameObject go1 = tools.setAObject(tools.loadPrefab("rewardWingEffect"), bagNode.transform.Find("scroll/view/content/wing"), new Vector2(-205 + 205 * (i % 3), 5 - 265 * (i / 3)));
                go1.transform.Find("image").GetComponent<Image>().sprite = tools.uiImage.GetSprite("wingEffect" + wingEffect[i][0]);
                go1.transform.Find("name").GetComponent<TextMeshProUGUI>().text = tools.getLocalString("wingEffectName" + wingEffect[i][0]);
                go1.transform.Find("des").GetComponent<TextMeshProUGUI>().text = tools.getLocalString("wingEffectDes" + wingEffect[i][0], new string[1] { "{0}" }, new string[1] { (wingEffectPer[wingEffect[i][0]] * wingEffect[i][1]).ToString() });
                go1.transform.Find("cost").gameObject.SetActive(true);
                go1.transform.Find("cost/costNum").GetComponent<TextMeshProUGUI>().text = wingEffect[i][1].ToString();
            }

            for (int i=0;i<ticket.Count;i++)
            {
                GameObject go2 = tools.setAObject(tools.loadPrefab("rewardWingEffect"), bagNode.transform.Find("scroll/view/content/ticket"), new Vector2(-205 + 205 * (i % 3), 5 - 265 * (i / 3)));

                go2.transform.Find("image").GetComponent<Image>().sprite = tools.uiImage.GetSprite("ticket" + ticket[i][0]);
                go2.transform.Find("name").GetComponent<TextMeshProUGUI>().text = tools.getLocalString("ticketName" + ticket[i][0]);
                go2.transform.Find("des").GetComponent<TextMeshProUGUI>().text = tools.getLocalString("ticketDes" + ticket[i][0]);
                go2.transform.Find("cost").gameObject.SetActive(true);
                go2.transform.Find("cost/costNum").GetComponent<TextMeshProUGUI>().text = ticket[i][1].ToString();
            }
        }

        yokesNode.SetActive(false);
        bagNode.transform.Find("scroll").gameObject.SetActive(false);

        bagNode.transform.Find("tag1").transform.localScale = new Vector2(1f, 1f);
        bagNode.transform.Find("tag2").transform.localScale = new Vector2(1f, 1f);
        bagNode.transform.Find("tag3").transform.localScale = new Vector2(1f, 1f);

        switch (type)
        {
            case 0:
                yokesNode.SetActive(true);
                bagNode.transform.Find("title").GetComponent<TextMeshProUGUI>().text = tools.getLocalString("yokeLong");
                bagNode.transform.Find("tag1").transform.localScale = new Vector2(1.3f, 1.3f);
                break;
            case 1:
                bagNode.transform.Find("scroll").gameObject.SetActive(true);
                bagNode.transform.Find("scroll/view/content/wing").gameObject.SetActive(true);
                bagNode.transform.Find("scroll/view/content/ticket").gameObject.SetActive(false);
                bagNode.transform.Find("title").GetComponent<TextMeshProUGUI>().text = tools.getLocalString("wingsLong");
                bagNode.transform.Find("tag2").transform.localScale = new Vector2(1.3f, 1.3f);
                break;
            case 2:
                bagNode.transform.Find("scroll").gameObject.SetActive(true);
                bagNode.transform.Find("scroll/view/content/wing").gameObject.SetActive(false);
                bagNode.transform.Find("scroll/view/content/ticket").gameObject.SetActive(true);
                bagNode.transform.Find("title").GetComponent<TextMeshProUGUI>().text = tools.getLocalString("goodsLong");
                bagNode.transform.Find("tag3").transform.localScale = new Vector2(1.3f, 1.3f);
                break;
        }
    }

    public void closeBag()
    {
        tools.playAudio("click", false, sc.sfxVolume);
        yokesNode.SetActive(false);
        bagNode.SetActive(false);
        yokesNode.transform.localScale = new Vector2(1f, 1f);
        yokesNode.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
        changeLight(true);
    }

    /// <summary>
    /// Rebuilds the ticket panel with a use button per entry. changeTicket calls this again
    /// whenever the panel is open, so the counts stay current.
    /// </summary>
    public void showTicket()
    {
        showTicketNode.SetActive(true);

        foreach (Transform child in showTicketNode.transform.Find("scroll/view/content"))
        {
            Destroy(child.gameObject);
        }

        for (int i = 0; i < ticket.Count; i++)
        {
            showTicketNode.transform.Find("scroll/view/content").GetComponent<RectTransform>().sizeDelta = new Vector2(210*ticket.Count, 260);
            // Items are centred 210 apart: for 2 tickets, x = -105 and 105.
            GameObject go1 = tools.setAObject(tools.loadPrefab("rewardWingEffect"), showTicketNode.transform.Find("scroll/view/content"), new Vector2(-105 * ticket.Count+105 + 210 * i, -20));
            go1.transform.Find("image").GetComponent<Image>().sprite = tools.uiImage.GetSprite("ticket" + ticket[i][0]);
            go1.transform.Find("name").GetComponent<TextMeshProUGUI>().text = tools.getLocalString("ticketName" + ticket[i][0]);
            go1.transform.Find("des").GetComponent<TextMeshProUGUI>().text = tools.getLocalString("ticketDes" + ticket[i][0]);
            go1.transform.Find("cost").gameObject.SetActive(true);
            go1.transform.Find("cost/costNum").GetComponent<TextMeshProUGUI>().text = ticket[i][1].ToString();
            go1.transform.Find("use").gameObject.SetActive(true);

            int ind = i;

            // Clears the cancel button, so only the mode started by the ticket used now adds its
            // handler.
            businessHideNode.transform.Find("cancel").GetComponent<Button>().onClick.RemoveAllListeners();

            go1.transform.Find("use").GetComponent<Button>().onClick.AddListener(delegate
            {
                tools.playAudio("click", false, sc.sfxVolume);
                // Ticket ids: 0 paint, 1 free reroll, 2 +3 exp, 3 heal 10 %, 4 sale mode, 5 copy
                // mode, 6 take a shop item, 7 random Huai, 8 leave without fighting. Paint, sale
                // and copy only start a mode here; paint spends its ticket in the palette.
                switch (ticket[ind][0])
                {
                    case 0:
                        //paint
                        businessHideNode.SetActive(true);
                        changeLight(false);

                        changeWingColorState = true;

                        for (int j = 0; j < yokeWing.Length; j++)
                        {
                            yokeWingSeq[j] = DOTween.Sequence();

                            yokeWingSeq[j].Append(yokeWing[j].transform.DOScale(new Vector2(1.2f, 1.2f), 0.5f)).Append(yokeWing[j].transform.DOScale(new Vector2(1f, 1f), 0.5f)).SetLoops(-1);

                            yokeWingSeq[j].Play();
                        }

                        businessHideNode.transform.Find("title").GetComponent<TextMeshProUGUI>().text = tools.getLocalString("paintingTitle1");

                        businessHideNode.transform.Find("title2").GetComponent<TextMeshProUGUI>().text = tools.getLocalString("paintingTitle2");

                        businessHideNode.transform.Find("cancel").GetComponent<Button>().onClick.AddListener(delegate
                        {
                            tools.playAudio("click", false, sc.sfxVolume);
                            changeLight(true);
                            closePainting();
                        });

                        closeTicket();
                        break;
                    case 1:
                        //choice
                        initShop(true);
                        changeTicket(0, 1);
                        break;
                    case 2:
                        //growth
                        changeExp(3);
                        changeTicket(0, 2);
                        break;
                    case 3:
                        //repair
                        changeBlood(1, (int)(planeBloodMax * 0.1f));
                        changeTicket(0, 3);
                        break;
                    case 4:
                        //sale
                        businessHideNode.SetActive(true);
                        changeLight(false);
                        businessHideNode.transform.Find("title").GetComponent<TextMeshProUGUI>().text = tools.getLocalString("saleTitle1");

                        businessHideNode.transform.Find("title2").GetComponent<TextMeshProUGUI>().text = tools.getLocalString("saleTitle2");

                        saleOriState = true;
                        shakeAllHuai();

                        businessHideNode.transform.Find("cancel").GetComponent<Button>().onClick.AddListener(delegate
                        {
                            tools.playAudio("click", false, sc.sfxVolume);
                            changeLight(true);
                            closeOriSale();
                        });

                        closeTicket();
                        changeShopMatch();
                        break;
                    case 5:
                        //copy
                        businessHideNode.SetActive(true);
                        changeLight(false);

                        businessHideNode.transform.Find("title").GetComponent<TextMeshProUGUI>().text = tools.getLocalString("copyTitle1");

                        businessHideNode.transform.Find("title2").GetComponent<TextMeshProUGUI>().text = tools.getLocalString("copyTitle2");

                        copyState = true;

                        shakeAllHuai();

                        businessHideNode.transform.Find("cancel").GetComponent<Button>().onClick.AddListener(delegate
                        {
                            tools.playAudio("click", false, sc.sfxVolume);
                            changeLight(true);
                            closeCopy();
                        });

                        closeTicket();
                        changeShopMatch();
                        break;
                    // 6 takes a random priced item for free, with the same placement and merge
                    // rules as buyAHuai.
                    case 6:
                        //take
                        bool isMoved = false;

                        List<int> canTake = new List<int>();

                        for (int j = 0; j < 5; j++)
                        {
                            if (shopPriceNode[j].activeInHierarchy)
                            {
                                canTake.Add(j);
                            }
                        }

                        if (canTake.Count == 0)
                        {
                            tools.showSmallTips("shopNoItem");
                            break;
                        }

                        int shopIndex = canTake[Random.Range(0, canTake.Count)];

                        for (int j = 0; j < 5; j++)
                        {
                            if (restHuai[j][0] == -1)
                            {
                                isMoved = true;
                                shopNode[shopIndex].SetActive(false);
                                shopPriceNode[shopIndex].SetActive(false);
                                shopHuaiName[shopIndex].gameObject.SetActive(false);
                                restNode[j].GetComponent<headControl>().initHead(shopHuai[shopIndex], 1, 1, j, this);
                                renewPRData();
                                combineHuai(shopHuai[shopIndex], 1);
                                changeTicket(0, 6);
                                shopHuai[shopIndex] = -1;
                                changeShopMatch();
                                break;
                            }
                        }

                        if (!isMoved)
                        {
                            if (combineHuai(shopHuai[shopIndex], 1, shopNode[shopIndex]))
                            {
                                shopNode[shopIndex].SetActive(false);
                                shopPriceNode[shopIndex].SetActive(false);
                                shopHuaiName[shopIndex].gameObject.SetActive(false);
                                changeTicket(0, 6);
                                shopHuai[shopIndex] = -1;
                                changeShopMatch();
                            }
                            else
                            {
                                tools.showSmallTips("noEmpty");
                            }
                        }
                        break;
                    // 7 rolls a Huai with the level's quality odds into the first empty rest slot.
                    // Unlike the shop roll, locked and level-3 Huai may come up.
                    case 7:
                        //rare
                        bool isAdded = false;

                        for (int k = 0; k < 5; k++)
                        {
                            if (restHuai[k][0] == -1)
                            {
                                isAdded = true;

                                huaiMeta huai = new huaiMeta();
                                int quality = 0;

                                int randomId = Random.Range(0, 100);

                                for (int j = 0; j < 5; j++)
                                {
                                    if (randomId < renewRatio[level - 1][j])
                                    {
                                        quality = j;
                                        break;
                                    }
                                    else
                                    {
                                        randomId -= renewRatio[level - 1][j];
                                    }
                                }

                                do
                                {
                                    huai = tools.huaiConfig[Random.Range(0, tools.huaiConfig.Count)];
                                } while (huai.quality != quality);

                                restNode[k].GetComponent<headControl>().initHead(huai.id, 1, 1, k, this);
                                renewPRData();
                                combineHuai(huai.id, 1);
                                changeTicket(0, 7);
                                break;
                            }
                        }

                        if (!isAdded)
                        {
                            tools.showSmallTips("noEmpty");
                        }
                        break;
                    // 8 returns to the map without rewards, except on a boss node.
                    case 8:
                        //invite
                        if (enemyTypeNow != 0)
                        {
                            showMap(false);
                            closeTicket();
                            changeTicket(0, 8);
                        }
                        else
                        {
                            tools.showSmallTips("thinkWhat");
                        }
                        break;
                }
            });
        }
    }

    /// <summary>
    /// True when any plane or rest slot holds id at level 3. initShop uses it to stop offering Huai
    /// that are already maxed.
    /// </summary>
    bool is3Star(int id)
    {
        bool back = false;

        for (int i=0;i< 6;i++)
        {
            if (planeHuai[i][0] == id&& planeHuai[i][1]==3)
            {
                back = true;
                break;
            }
        }

        for (int i = 0; i < 5; i++)
        {
            if (restHuai[i][0] == id && restHuai[i][1] == 3)
            {
                back = true;
                break;
            }
        }

        return back;
    }

    /// <summary>
    /// Leaves sale mode, stops the pulse started by shakeAllHuai and resets slot scale.
    /// </summary>
    public void closeOriSale()
    {
        businessHideNode.SetActive(false);
        saleOriState = false;

        for (int i = 0; i < planeHuai.Length; i++)
        {
            yokePlaneSeq[i].Kill();
            planeHuaiNode[i].transform.localScale = new Vector2(1f, 1f);
        }

        for (int i = 0; i < restHuai.Length; i++)
        {
            yokeRestSeq[i].Kill();
            restNode[i].transform.localScale = new Vector2(1f, 1f);
        }
    }

    /// <summary>
    /// Leaves copy mode with the same cleanup as closeOriSale.
    /// </summary>
    public void closeCopy()
    {
        businessHideNode.SetActive(false);
        copyState = false;

        for (int i = 0; i < planeHuai.Length; i++)
        {
            yokePlaneSeq[i].Kill();
            planeHuaiNode[i].transform.localScale = new Vector2(1f, 1f);
        }

        for (int i = 0; i < restHuai.Length; i++)
        {
            yokeRestSeq[i].Kill();
            restNode[i].transform.localScale = new Vector2(1f, 1f);
        }
    }

    /// <summary>
    /// Leaves paint mode and stops the wing pulse.
    /// </summary>
    public void closePainting()
    {
        paintingNode.SetActive(false);
        businessHideNode.SetActive(false);
        changeWingColorState = false;
        for (int j = 0; j < yokeWing.Length; j++)
        {
            yokeWingSeq[j].Kill();
            yokeWing[j].transform.localScale = new Vector2(1f, 1f);
        }
    }

    public void closeTicket()
    {
        showTicketNode.SetActive(false);
    }

    /// <summary>
    /// Type 0 spends one ticket of id and removes the entry when its count reaches 0; a missing id
    /// changes nothing. Type 1 adds one, creating the entry if needed. Afterwards it updates the
    /// total, pulses the bag icon while any tickets remain, and rebuilds the panel if it is open.
    /// </summary>
    public void changeTicket(int type, int id)
    {
        switch (type)
        {
            case 0:
                for (int i=0;i<ticket.Count;i++)
                {
                    if(ticket[i][0]== id)
                    {
                        ticket[i][1]--;
                        if(ticket[i][1]==0)
                        {
                            ticket.RemoveAt(i);
                        }
                        break;
                    }
                }
                break;
            case 1:
                bool exist = false;
                for(int i=0;i<ticket.Count;i++)
                {
                    if(ticket[i][0]==id)
                    {
                        ticket[i][1]++;
                        exist = true;
                        break;
                    }
                }

                if(!exist)
                {
                    ticket.Add(new int[] { id,1 });
                }
                break;
        }

        int ticketNum = 0;

        for (int i = 0; i < ticket.Count; i++)
        {
            ticketNum += ticket[i][1];
        }

        // The old pulse is killed before any restart, so only one runs.
        ticketBagSeq.Kill();
        ticketBag.localScale = new Vector2(1f, 1f);

        if (ticketNum > 0)
        {
            ticketBagSeq = DOTween.Sequence();
            ticketBagSeq.Append(ticketBag.DOScale(new Vector2(1.2f, 1.2f), 0.5f)).Append(ticketBag.DOScale(new Vector2(1f, 1f), 0.5f)).SetLoops(-1);
            ticketBagSeq.Play();
        }

        ticketAllNumText.text = ticketNum.ToString();

        if (showTicketNode.activeInHierarchy)
        {
            showTicket();
        }
    }

    /// <summary>
    /// Writes the run under the keys startGame reads back. haveSaveData stores gameMode, which
    /// marks the run as resumable; endGame sets it back to -1. No fight state is written.
    /// </summary>
    public void saveBattleMessage()
    {
        sc.haveSaveData = gameMode;
        ES3.Save<int>("haveSaveData", gameMode, sc.settings);
        ES3.Save<int>("saveStepNum", saveStepNum, sc.settings);
        ES3.Save<int>("coinNum", coinNum, sc.settings);
        ES3.Save<int>("level", level, sc.settings);
        ES3.Save<int>("expNow", expNow, sc.settings);
        ES3.Save<int>("universeNum", universeNum, sc.settings);
        ES3.Save<int>("planeBloodNow", planeBloodNow, sc.settings);
        ES3.Save<int>("planeBloodMax", planeBloodMax, sc.settings);
        ES3.Save<List<int>>("enemyBossHandPool", enemyBossHandPool, sc.settings);
        ES3.Save<List<int>>("enemyBossPassivePool", enemyBossPassivePool, sc.settings);
        ES3.Save<List<int>>("eventPool", eventPool, sc.settings);
        ES3.Save<int[]>("wingPainting", wingPainting, sc.settings);
        ES3.Save<int>("enemyHandBossIndex", enemyHandBossIndex, sc.settings);
        ES3.Save<int>("enemyPassiveBossIndex", enemyPassiveBossIndex, sc.settings);
        ES3.Save<int>("eventIndex", eventIndex, sc.settings);
        ES3.Save<int>("allPointNum", allPointNum, sc.settings);
        ES3.Save<List<int[]>>("mapMessage", mapMessage, sc.settings);
        ES3.Save<List<int[]>>("mapConnect", mapConnect, sc.settings);
        ES3.Save<int>("mapPlanePosition", mapPlanePosition, sc.settings);
        ES3.Save<int>("universeStepNum", universeStepNum, sc.settings);
        ES3.Save<int[][]>("planeHuai", planeHuai, sc.settings);
        ES3.Save<int[][]>("restHuai", restHuai, sc.settings);
        ES3.Save<int[]>("shopHuai", shopHuai, sc.settings);
        ES3.Save<List<int[]>>("wingEffect", wingEffect, sc.settings);
        ES3.Save<List<int[]>>("ticket", ticket, sc.settings);
        ES3.Save<bool>("haveAdsReborn", haveAdsReborn, sc.settings);
        ES3.Save<bool>("lockShopState", lockShopState, sc.settings);
        ES3.Save<bool[]>("mapPointInteractable", mapPointInteractable, sc.settings);
        ES3.Save<int>("growStep", growStep, sc.settings);
        ES3.Save<int>("commonGroupEnemyNum", commonGroupEnemyNum, sc.settings);
        ES3.Save<int[][]>("planeSide", planeSide, sc.settings);
        ES3.Save<int[][]>("restSide", restSide, sc.settings);
    }

    /// <summary>
    /// Pauses with three choices. Give up ends the run as a loss at once. Back returns home without
    /// clearing the save flag. Continue resumes. Listeners are cleared first so repeated pauses do
    /// not stack them.
    /// </summary>
    public void pause()
    {
        tools.playAudio("click", false, sc.sfxVolume);
        pauseNode.SetActive(true);
        sc.bookNode.SetActive(true);
        tools.pauseGame(1);
        pauseNode.transform.Find("giveUp").GetComponent<Button>().onClick.RemoveAllListeners();
        pauseNode.transform.Find("back").GetComponent<Button>().onClick.RemoveAllListeners();
        pauseNode.transform.Find("continue").GetComponent<Button>().onClick.RemoveAllListeners();

        pauseNode.transform.Find("giveUp").GetComponent<Button>().onClick.AddListener(delegate
        {
            tools.playAudio("click", false, sc.sfxVolume);
            tools.pauseGame(-1);
            fightState = false;
            pauseNode.SetActive(false);
            sc.bookNode.SetActive(false);
            endGame(false, 0);
            fightBgm.Stop();
            bossBgm.Stop();
            sc.homeBgm.Play();
        });

        pauseNode.transform.Find("back").GetComponent<Button>().onClick.AddListener(delegate
        {
            tools.playAudio("click", false, sc.sfxVolume);
            tools.pauseGame(-1);
            tools.loadBlack(delegate ()
            {
                fightState = false;
                pauseNode.SetActive(false);
                sc.bookNode.SetActive(false);
                yokeRestNode.SetActive(true);
                yokesNode.SetActive(false);
                this.gameObject.SetActive(false);
                sc.gameObject.SetActive(true);
                fightBgm.Stop();
                bossBgm.Stop();
                sc.homeBgm.Play();

                fightPlane.GetComponent<CanvasGroup>().alpha = 1;

                for (int i = 0; i < enemyBossNow.Count; i++)
                {
                    if(enemyBossNow[i])
                    {
                        Destroy(enemyBossNow[i].gameObject);
                    }
                }

                sc.refreshMainMessage();
            },delegate ()
            {
                if (sc.guideStep == 3)
                {
                    tools.goGuide(300);
                }
            });
        });

        pauseNode.transform.Find("continue").GetComponent<Button>().onClick.AddListener(delegate
        {
            tools.playAudio("click", false, sc.sfxVolume);
            tools.pauseGame(-1);
            pauseNode.SetActive(false);
            sc.bookNode.SetActive(false);
        });
    }

    /// <summary>
    /// Ends a run. It computes meat, records a new best, clears the save flag, and plays a win or
    /// loss sequence before the result panel. meat is (universeStepNum - 1) * 5 * universeNum, so
    /// 12 steps in universe 2 give 11 * 5 * 2 = 110; 0 steps give 0.
    /// </summary>
    public void endGame(bool win,float waitTime)
    {
        int meat = 0;

        bool showBest = false;

        onDragState = false;

        tools.timeScaleBase = 1f;

        meat = ((universeStepNum > 0) ? universeStepNum - 1 : 0) * 5 * universeNum;

        cantTouchNode.SetActive(true);

        if (win)
        {
            // Winning at the highest unlocked step adds 100 * (step + 1) meat and unlocks the next
            // step, so step 2 adds 300.
            if (saveStepNum == sc.stepNumHigh)
            {
                showBest = true;
                meat += 100 * (saveStepNum + 1);
                sc.stepNumHigh = sc.stepNumHigh + 1;
                ES3.Save("stepNumHigh", sc.stepNumHigh, sc.settings);
            }

            giveMeat();
            StartCoroutine(winShow());
            return;
        }

        // Endless runs record universeStepNum - 1 as the best when it beats the old one.
        if (gameMode != 0)
        {
            if(universeStepNum - 1> sc.endlessHigh)
            {
                showBest = true;
                sc.endlessHigh = universeStepNum - 1;
                ES3.Save("endlessHigh", sc.endlessHigh, sc.settings);
            }
        }

        giveMeat();
        StartCoroutine(lossShow());

        // Pays meat and clears the save flag both in memory and in storage.
        void giveMeat()
        {
            sc.changeMeat(1, meat);
            sc.haveSaveData = -1;
            ES3.Save("haveSaveData", -1, sc.settings);
        }

        IEnumerator winShow()
        {
            endPlayerNode.SetActive(true);
            fightPlane.transform.DOLocalMove(new Vector2(0f, -500f), 2f);
            fightWingFather.GetComponent<CanvasGroup>().alpha = 0f;
            yield return new WaitForSeconds(2f);
            fightPlane.transform.DOLocalMove(new Vector2(0f, 0f), 3f);
            endPlayerNode.transform.DOLocalMove(new Vector2(-210f, 60f),3f);
            yield return new WaitForSeconds(3f);
            endPlayerNode.transform.DOLocalMove(new Vector2(-100f, -300f), 2f);
            endPlayerNode.transform.DOScale(new Vector2(4f, 4f), 2f);
            fightPlane.transform.DOLocalMove(new Vector2(10f, -335f), 2f);
            fightPlane.transform.DOScale(new Vector2(0.32f, 0.32f), 2f);
            yield return new WaitForSeconds(2f);
            endTitleText.DOFade(1, 1f);
            yield return new WaitForSeconds(2f);
            
            show();
        }

        IEnumerator lossShow()
        {
            fightWingFather.GetComponent<CanvasGroup>().alpha = 0f;
            fightPlane.GetComponent<CanvasGroup>().DOFade(0f, 1f);
            // waitTime delays the panel after the fade: death passes 2 s and giving up passes 0.
            yield return new WaitForSeconds(waitTime);
            show();
        }

        void show()
        {
            cantTouchNode.SetActive(false);
            endMessageNode.SetActive(true);
            yokesNode.SetActive(true);
            yokeRestNode.SetActive(false);

            endMeatNum.text = "+" + meat;

            yokeFaceTitle.color = new Color(1f, 1f, 1f, 1f);

            yokeColorTitle.color = new Color(1f, 1f, 1f, 1f);

            if (win)
            {
                if (showBest)
                {
                    endBestNode.SetActive(true);
                    endBestText.text = tools.getLocalString("unlockNewStep");
                }
                endResult.text = tools.getLocalString("win");
            }
            else
            {
                if(gameMode!=0)
                {
                    if (showBest)
                    {
                        endBestNode.SetActive(true);
                        endBestText.text = tools.getLocalString("newEndlessHigh");
                    }
                }
                endResult.text = tools.getLocalString("loss");
            }

            if (gameMode == 0)
            {
                endTips.text = tools.getLocalString("stepNumNow", new string[1] { "{0}" }, new string[1] { saveStepNum.ToString() });
            }
            else
            {
                endTips.text = tools.getLocalString("endlessNumHigh", new string[1] { "{0}" }, new string[1] { universeStepNum.ToString() });
            }

            endMessageNode.GetComponent<Button>().onClick.RemoveAllListeners();

            // Clicking the panel returns home, restores the scene's default colours and scales,
            // and destroys the bosses of the last fight.
            endMessageNode.GetComponent<Button>().onClick.AddListener(delegate
            {
                tools.playAudio("click", false, sc.sfxVolume);

                tools.loadBlack(delegate ()
                {
                    endMessageNode.SetActive(false);
                    yokeRestNode.SetActive(true);
                    endBestNode.SetActive(false);
                    yokesNode.SetActive(false);
                    this.gameObject.SetActive(false);
                    sc.gameObject.SetActive(true);
                    endPlayerNode.SetActive(false);

                    yokeFaceTitle.color = new Color(0f, 0f, 0f, 1f);

                    yokeColorTitle.color = new Color(0f, 0f, 0f, 1f);

                    sc.initBook();

                    fightBgm.Stop();
                    bossBgm.Stop();
                    sc.homeBgm.Play();

                    endPlayerNode.transform.localScale = new Vector2(8f, 8f);
                    fightPlane.GetComponent<CanvasGroup>().alpha = 1f;
                    endTitleText.color = new Color(0f, 0f, 0f, 0f);

                    //clear all boss plane
                    for (int i = 0; i < enemyBossNow.Count; i++)
                    {
                        if (enemyBossNow[i])
                        {
                            Destroy(enemyBossNow[i].gameObject);
                        }
                    }

                    sc.refreshMainMessage();
                }, delegate ()
                {
                    if (sc.guideStep == 3)
                    {
                        tools.goGuide(300);
                    }
                });
            });
        }
    }

    /// <summary>
    /// Fills the enemy panel. It shows a display copy of the boss prefab with its collider and
    /// enemyControl disabled, a card per captain with its effect[1] and skill cooldown, and the
    /// boss type, blood, attack and attack speed to two decimals.
    /// </summary>
    public void reloadEnemyMessage(int planeId,int[] captainId,int blood,int atk,float atkSpeed)
    {
        foreach (Transform child in enemyMessageNode.transform.Find("bossPos"))
        {
            Destroy(child.gameObject);
        }

        foreach (Transform child in enemyMessageNode.transform.Find("captain"))
        {
            Destroy(child.gameObject);
        }

        GameObject bossNode =  tools.setAObject(tools.loadPrefab("enemy/boss" + planeId), enemyMessageNode.transform.Find("bossPos"), new Vector2(0, 0));
        bossNode.GetComponent<Collider2D>().enabled = false;
        bossNode.GetComponent<enemyControl>().enabled = false;
        bossNode.name = "boss";

        // Monster nodes pass null and get no captain cards.
        if(captainId!=null)
        {
            for (int i = 0; i < captainId.Length; i++)
            {
                GameObject captainNode = tools.setAObject(tools.loadPrefab("captainMessage"), enemyMessageNode.transform.Find("captain"), new Vector2(0, 0));
                captainNode.transform.position = enemyMessageNode.transform.Find("captainMessage" + (i + 1)).position;
                captainNode.transform.Find("name").GetComponent<TextMeshProUGUI>().text = Tools.tools.getLocalString(tools.enemyConfig[captainId[i]].enemyName, null, null);
                captainNode.transform.Find("des").GetComponent<TextMeshProUGUI>().text = Tools.tools.getLocalString(tools.enemyConfig[captainId[i]].enemyDes, new string[] { "{0}", "{1}" }, new string[] { tools.enemyConfig[captainId[i]].effect[1].ToString(), tools.enemyConfig[captainId[i]].skillCD .ToString()});
            }
        }

        enemyMessageNode.transform.Find("type").GetComponent<TextMeshProUGUI>().text = Tools.tools.getLocalString("planeType") + Tools.tools.getLocalString("plane" + planeId);

        enemyMessageNode.transform.Find("blood").GetComponent<TextMeshProUGUI>().text = Tools.tools.getLocalString("blood") + blood;

        enemyMessageNode.transform.Find("atk").GetComponent<TextMeshProUGUI>().text = Tools.tools.getLocalString("attack") + atk;

        enemyMessageNode.transform.Find("atkSpeed").GetComponent<TextMeshProUGUI>().text = Tools.tools.getLocalString("attackSpeed", new string[1] { "{0}" }, new string[1] { atkSpeed.ToString("f2") });
    }

    /// <summary>
    /// Paired with closeEnemyMessage: pauseGame(1) here and pauseGame(-1) there.
    /// </summary>
    public void showEnemyMessage()
    {
        enemyMessageNode.SetActive(true);
        tools.pauseGame(1);
    }

    public void closeEnemyMessage()
    {
        tools.playAudio("click", false, sc.sfxVolume);
        enemyMessageNode.SetActive(false);
        tools.pauseGame(-1);
    }

    /// <summary>
    /// Shows smallRepairRatio as a percent: 20 by default.
    /// </summary>
    public void openRepair()
    {
        repairNode.SetActive(true);

        smallRepairDesText.text = tools.getLocalString("smallRepairDes", new string[1] { "{0}" }, new string[1] { (smallRepairRatio * 100f).ToString() });
    }

    /// <summary>
    /// 0 heals 20 % of max blood and saves. 1 trades the heal for one wing effect pick, saved when
    /// collected. -1 skips and saves.
    /// </summary>
    public void buyRepair(int type)
    {
        tools.playAudio("click", false, sc.sfxVolume);
        switch (type)
        {
            case 0:
                changeBlood(1, (int)(planeBloodMax * smallRepairRatio));
                repairNode.SetActive(false);
                saveBattleMessage();
                break;
            case 1:
                List<int[]> array = new List<int[]>();
                array.Add(new int[] {1,1 });
                repairNode.SetActive(false);
                showReward(array);
                break;
            case -1:
                saveBattleMessage();
                repairNode.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// Adds one stack of wing effect type and recomputes the wing stats.
    /// </summary>
    public void getWingEffect(int type,bool show)
    {
        bool exist = false;

        for (int i=0;i< wingEffect.Count; i++)
        {
            if(type== wingEffect[i][0])
            {
                exist = true;
                wingEffect[i][1]++;
                break;
            }
        }

        if(!exist)
        {
            wingEffect.Add(new int[] { type, 1 });
        }

        setWingEffect();
    }

    /// <summary>
    /// Recomputes wing stats from wingEffect. Types 0 and 1 add 50 % per stack as ratios, so two
    /// attack stacks give 1.0; types 2-4 add one count per stack.
    /// </summary>
    public void setWingEffect()
    {
        wingAttackRatio = 0f;
        wingAttackSpeedRatio = 0f;
        wingContineNum = 0;
        wingDoubleNum = 0;
        wingExtraNum = 0;

        for (int i = 0; i < wingEffect.Count; i++)
        {
            switch (wingEffect[i][0])
            {
                case 0://attack
                    wingAttackRatio += (wingEffectPer[wingEffect[i][0]] * wingEffect[i][1] / 100f);
                    break;
                case 1://attackSpeed
                    wingAttackSpeedRatio += (wingEffectPer[wingEffect[i][0]] * wingEffect[i][1] / 100f);
                    break;
                case 2:
                    wingDoubleNum += (wingEffectPer[wingEffect[i][0]] * wingEffect[i][1]);
                    break;
                case 3:
                    wingContineNum += (wingEffectPer[wingEffect[i][0]] * wingEffect[i][1]);
                    break;
                case 4:
                    wingExtraNum += (wingEffectPer[wingEffect[i][0]] * wingEffect[i][1]);
                    break;
            }
        }

        renewWingAttackText();
    }

    /// <summary>
    /// Builds a single showReward entry {2, id, ..., id} with num copies of id: (3, 2) gives {2, 3,
    /// 3}, and num 0 gives {2}, an entry with no tickets.
    /// </summary>
    internal static List<int[]> ticketReward(int id,int num)
    {
        List<int[]> array = new List<int[]>();
        int[] reward = new int[num + 1];
        reward[0] = 2;
        for (int j = 1; j < reward.Length; j++)
        {
            reward[j] = id;
        }
        array.Add(reward);
        return array;
    }

    /// <summary>
    /// Starts a looping pulse on every occupied plane and rest slot; closeOriSale and closeCopy
    /// stop it.
    /// </summary>
    void shakeAllHuai()
    {
        for (int i = 0; i < planeHuai.Length; i++)
        {
            if (planeHuai[i][0] != -1)
            {
                yokePlaneSeq[i] = DOTween.Sequence();

                yokePlaneSeq[i].Append(planeHuaiNode[i].transform.DOScale(new Vector2(1.2f, 1.2f), 0.5f)).Append(planeHuaiNode[i].transform.DOScale(new Vector2(1f, 1f), 0.5f)).SetLoops(-1);

                yokePlaneSeq[i].Play();
            }
        }

        for (int i = 0; i < restHuai.Length; i++)
        {
            if (restHuai[i][0] != -1)
            {
                yokeRestSeq[i] = DOTween.Sequence();

                yokeRestSeq[i].Append(restNode[i].transform.DOScale(new Vector2(1.2f, 1.2f), 0.5f)).Append(restNode[i].transform.DOScale(new Vector2(1f, 1f), 0.5f)).SetLoops(-1);

                yokeRestSeq[i].Play();
            }
        }
    }

    /// <summary>
    /// Lists the odds of the first four qualities per level from renewRatio.
    /// </summary>
    public void showLevelAsk()
    {
        sc.askNode.SetActive(true);

        string askData = tools.getLocalString("levelAsk") + "\n";

        for (int i = 0; i < 6; i++)
        {
            askData += "LV" + (i + 1) + ":" + renewRatio[i][0] + "%/" + renewRatio[i][1] + "%/" + renewRatio[i][2] + "%/" + renewRatio[i][3] + "%";

            if (i != 5)
            {
                askData += "\n";
            }
        }

        sc.askDes.text = askData;
    }

    /// <summary>
    /// Pops the dialog in over 0.2 s and shrinks it 1.2 s later. DOKill first stops any tween still
    /// running from an earlier dialog.
    /// </summary>
    public void showDialog(string key)
    {
        selfDialog.localScale = new Vector2(0f, 0f);
        Debug.Log(key);
        selfDialogText.text = tools.getLocalString(key);
        selfDialog.DOKill();
        StartCoroutine(dialogAnim());
    }

    IEnumerator dialogAnim()
    {
        selfDialog.DOScale(new Vector2(1f, 1f), 0.2f);
        yield return new WaitForSeconds(1.2f);
        selfDialog.DOScale(new Vector2(0f, 0f), 0.2f);
    }

    /// <summary>
    /// Moves the plane with the pointer, keeping the grab offset, and clamps it with tools.cantOut.
    /// The wing holder follows even when movement is blocked.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        if (!enemyTimePauseState && !cantControlState && !sleepState && !dizzyState && onDragState && fightState)
        {
            fightPlane.transform.position = eventData.position - offsetPos;
            tools.cantOut(fightPlane.transform);
        }

        fightWingFather.position = fightPlane.transform.position;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!enemyTimePauseState && !cantControlState && !sleepState && !dizzyState && fightState)
        {
            // Records the grab offset, so the plane does not jump to the pointer.
            offsetPos = eventData.position - (Vector2)fightPlane.transform.position;
            onDragState = true;
        }
    }

    /// <summary>
    /// Shakes this object's own transform, which moves everything under it, with randomness 90, no
    /// snapping and a fade-out.
    /// </summary>
    public void shakeCamera(float time, float strength, int vibrato)
    {
        transform.DOShakePosition(time, strength, vibrato, 90f, false, true);
    }
}
