/*
 * Acts as a scene-wide helper singleton: on Awake it loads JSON config tables, sprite atlases and
 * voice clips from Resources, then serves them to other scripts through the static tools
 * reference. Most other methods build UI from prefabs (dialogs, tips, tutorial highlights),
 * localize text through localConfig, and pace effects with coroutines and DOTween fades. Bullets
 * and mana balls are recycled through pools made of an object list plus a parallel bool list,
 * where true marks a free slot and each pooled object carries its slot index back for recycling.
 * Pausing is reference-counted in pauseCount, and the tutorial flow raises and lowers that count
 * step by step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using DG.Tweening;
using TMPro;
using System;
using UnityEngine.UI;
using UnityEngine.U2D;
using System.Reflection;

public class Tools : MonoBehaviour
{
    public delegate void DelegateDone();
    public delegate void DelegateEnd();
    public delegate void dialogCallback1();
    public delegate void dialogCallback2();

    /// <summary>
    /// Static instance assigned in Awake; other scripts and several methods here reach shared state
    /// through it, so it is null until this component has woken.
    /// </summary>
    public static Tools tools;

    /// <summary>
    /// Names of voice clips to load; loadAllAudio reads this array from entry 0 of constConfig, not
    /// from this instance.
    /// </summary>
    public string[] voicePool;
    public int[] randGoodsPool;
    public int[] randStatePool;
    public int[] randWorryPool;
    public int[] randToyPool;
    public int[] randCommonEnemyPool;
    public int[] randBossEnemyPool;
    public int[] randSkillPool;
    public int[] bossPool;
    /// <summary>
    /// Selects the column getLocalString reads: "sch", "tch", "en" or "jp"; any other value falls
    /// back to en.
    /// </summary>
    public string language = "sch";
    /// <summary>
    /// Const table deserialized as Tools instances, so its JSON fills this class's public arrays
    /// such as voicePool; only key 0 is read in this file.
    /// </summary>
    public Dictionary<int, Tools> constConfig = new Dictionary<int, Tools>();
    public Dictionary<int, huaiMeta> huaiConfig = new Dictionary<int, huaiMeta>();
    public Dictionary<int, enemyMeta> enemyConfig = new Dictionary<int, enemyMeta>();
    public Dictionary<string, localMeta> localConfig = new Dictionary<string, localMeta>();
    public Dictionary<int, yokeMeta> yokeConfig = new Dictionary<int, yokeMeta>();
    public Dictionary<int, eventMeta> eventConfig = new Dictionary<int, eventMeta>();
    public Dictionary<int, missionMeta> missionConfig = new Dictionary<int, missionMeta>();
    public Dictionary<int, guideMeta> guideConfig = new Dictionary<int, guideMeta>();
    /// <summary>
    /// Clips keyed by their voicePool name; playAudio throws KeyNotFoundException for a key not
    /// loaded here.
    /// </summary>
    public Dictionary<string, AudioClip> audioLoad = new Dictionary<string, AudioClip>();
    public SpriteAtlas cardImage;
    public SpriteAtlas buildImage;
    public SpriteAtlas qitaImage;
    public SpriteAtlas faceImage;
    public SpriteAtlas bulletImage;
    public SpriteAtlas skillImage;
    public SpriteAtlas eventImage;
    public SpriteAtlas uiImage;
    public GameObject black;

    /// <summary>
    /// Pooled bullet objects per prefab key; each list lines up index for index with the bool list
    /// in bulletLengthPool.
    /// </summary>
    public Dictionary<string, List<GameObject>> bulletPool = new Dictionary<string, List<GameObject>>();
    /// <summary>
    /// True means the slot at that index is free to hand out, false means it is in use.
    /// </summary>
    public Dictionary<string, List<bool>> bulletLengthPool = new Dictionary<string, List<bool>>();
    public GameObject guideNode;
    public GameObject guideLight;
    public GameObject guideButton;
    public GameObject guideTalkNode;
    public TextMeshProUGUI guideTalkText;
    public TextMeshProUGUI guideTalkButtonText;
    public GameObject guideTalkButton;
    public gameControl gc;
    public Transform bulletPoolFather;

    public Transform manaBallPoolFather;
    /// <summary>
    /// Mana ball pool; manaBallLengthPool marks free slots with true at the same index.
    /// </summary>
    public List<GameObject> manaBallPool;
    public List<bool> manaBallLengthPool;

    /// <summary>
    /// Time scale restored when pauseCount drops back to zero.
    /// </summary>
    public float timeScaleBase = 1;

    /// <summary>
    /// Number of outstanding pause requests; pauseGame keeps it at zero or above.
    /// </summary>
    public int pauseCount = 0;
    public Transform ui;

    /// <summary>
    /// The singleton is set first, and JSON must load before audio because loadAllAudio reads the
    /// voice list out of constConfig[0].
    /// </summary>
    private void Awake()
    {
        tools = this;
        loadAllJson();
        loadAllSprite();
        loadAllAudio();
    }

    /// <summary>
    /// Returns null when no TextAsset exists at the Resources path, which makes the .text reads in
    /// loadAllJson throw.
    /// </summary>
    TextAsset getJsonFile(string path)
    {
        return Resources.Load(path) as TextAsset;
    }

    /// <summary>
    /// Only the face, bullet, skill and ui atlases are assigned here; the other atlas fields are
    /// left untouched.
    /// </summary>
    public void loadAllSprite()
    {
        faceImage = Resources.Load("image/face/face") as SpriteAtlas;
        bulletImage = Resources.Load("image/bullet/bullet") as SpriteAtlas;
        skillImage = Resources.Load("image/skill/skill") as SpriteAtlas;
        uiImage = Resources.Load("image/ui/ui") as SpriteAtlas;
    }
    /// <summary>
    /// Each table replaces the dictionary it targets wholesale; a missing or malformed file throws
    /// and stops the remaining loads.
    /// </summary>
    public void loadAllJson()
    {
        constConfig = JsonConvert.DeserializeObject<Dictionary<int, Tools>>(getJsonFile("config/const").text);
        huaiConfig = JsonConvert.DeserializeObject<Dictionary<int, huaiMeta>>(getJsonFile("config/huai").text);
        enemyConfig = JsonConvert.DeserializeObject<Dictionary<int, enemyMeta>>(getJsonFile("config/enemy").text);
        localConfig = JsonConvert.DeserializeObject<Dictionary<string, localMeta>>(getJsonFile("config/local").text);
        yokeConfig = JsonConvert.DeserializeObject<Dictionary<int, yokeMeta>>(getJsonFile("config/yoke").text);
        eventConfig = JsonConvert.DeserializeObject<Dictionary<int, eventMeta>>(getJsonFile("config/event").text);
        missionConfig = JsonConvert.DeserializeObject<Dictionary<int, missionMeta>>(getJsonFile("config/mission").text);
        guideConfig = JsonConvert.DeserializeObject<Dictionary<int, guideMeta>>(getJsonFile("config/guide").text);
    }

    /// <summary>
    /// Loads every clip named in constConfig[0].voicePool from the voice folder; a duplicate name
    /// makes Dictionary.Add throw, and a clip that is not found is stored as null.
    /// </summary>
    public void loadAllAudio()
    {
        for (int i = 0; i < constConfig[0].voicePool.Length; i++)
        {
            AudioClip a = Resources.Load("voice/" + constConfig[0].voicePool[i]) as AudioClip;
            audioLoad.Add(constConfig[0].voicePool[i], a);
        }
    }

    /// <summary>
    /// Each call adds a fresh AudioSource to this object and scales the volume by the bgm or sfx
    /// setting read from the "start" child's startControl. Sound effects schedule the source's
    /// removal after the clip length, while looping music keeps it, so the caller must stop or
    /// destroy the returned source.
    /// </summary>
    public AudioSource playAudio(string key, bool isBgm, float volume)
    {
        AudioSource a = gameObject.AddComponent<AudioSource>();
        a.clip = audioLoad[key];
        a.loop = isBgm;
        if (isBgm)
        {
            a.volume = volume * transform.Find("start").GetComponent<startControl>().bgmVolume;
        }
        else
        {
            a.volume = volume * transform.Find("start").GetComponent<startControl>().sfxVolume;
            Destroy(a, a.clip.length);
        }
        a.Play();
        return a;
    }

    /// <summary>
    /// Prepends the prefab folder; a path that is not found yields null, which makes Instantiate in
    /// setAObject throw.
    /// </summary>
    public GameObject loadPrefab(string path)
    {
        return (GameObject)Resources.Load("prefab/" + path);
    }

    /// <summary>
    /// Linear search returning the first matching index, or -1 when num is absent or the array is
    /// empty.
    /// </summary>
    public int getIndex(int num, int[] arr)
    {
        for (int i = 0; i < arr.Length; i++)
        {
            if (num == arr[i])
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Replaces every occurrence of each key[i] with num[i], in key order, by splitting on the key
    /// and joining with the replacement; for example "Deal {0}" with key {"{0}"} and num {"5"}
    /// splits into "Deal " and "" and joins to "Deal 5". num must be at least as long as key, an
    /// absent key leaves the text unchanged, and later keys also act on text inserted by earlier
    /// ones.
    /// </summary>
    public static string changeString(string ori, string[] key, string[] num)
    {
        for (int i = 0; i < key.Length; i++)
        {
            string[] tempStrArray = ori.Split(new string[] { key[i] }, StringSplitOptions.None);
            if (tempStrArray.Length > 1)
            {
                ori = string.Join(num[i], tempStrArray);
            }
            else
            {
                ori = tempStrArray[0];
            }
        }
        return ori;
    }

    /// <summary>
    /// Builds a shuffled copy by inserting each item at a random position among the newList.Count +
    /// 1 available slots, so the input list keeps its order.
    /// </summary>
    public static List<T> RandomSortList<T>(List<T> ListT)
    {
        System.Random random = new System.Random();
        List<T> newList = new List<T>();
        foreach (T item in ListT)
        {
            newList.Insert(random.Next(newList.Count + 1), item);
        }
        return newList;
    }

    /// <summary>
    /// Instantiates under parent with worldPositionStays false so the prefab's local layout is
    /// kept, then sets its anchored position; the prefab must have a RectTransform.
    /// </summary>
    public GameObject setAObject(GameObject prefab, Transform parent, Vector2 pos)
    {
        GameObject go = Instantiate(prefab);
        go.transform.SetParent(parent, false);
        go.GetComponent<RectTransform>().anchoredPosition = pos;
        return go;
    }

    /// <summary>
    /// Fades the black cover in over half a second, runs callback while the screen is covered,
    /// unloads unused assets, fades back out and finally runs callback2. The waits are
    /// WaitForSeconds, which use scaled time, so while pauseCount is above zero the sequence stalls
    /// until time resumes.
    /// </summary>
    public void loadBlack(DelegateDone callback, DelegateEnd callback2 = null)
    {
        IEnumerator loadBlackC()
        {
            // Matches the fade-in duration so callback runs once the cover is fully opaque.
            yield return new WaitForSeconds(.5f);
            callback.Invoke();
            yield return new WaitForSeconds(.5f);
            Resources.UnloadUnusedAssets();
            black.GetComponent<Image>().DOFade(0, .5f);
            yield return new WaitForSeconds(.5f);
            black.SetActive(false);
            if (callback2 != null)
            {
                callback2.Invoke();
            }
        }
        black.SetActive(true);
        black.GetComponent<Image>().DOFade(1, .5f);
        StartCoroutine(loadBlackC());
    }

    /// <summary>
    /// Deep copies through reflection: value types come back as given, reference types are created
    /// with Activator.CreateInstance, which needs a parameterless constructor, and every public
    /// field plus every public settable property is copied. Values implementing ICloneable are
    /// copied with Clone, whose depth depends on that type (an array's Clone copies only its
    /// elements' references); other values recurse. Exceptions thrown while reading or setting a
    /// property are swallowed, leaving that property at its default.
    /// </summary>
    public object CopyOjbect(object obj)
    {
        if (obj == null) //如果传递过来的是空值直接返回null
            return null;
        object targetDeepCopyObj;
        Type targetType = obj.GetType();
        if (targetType.IsValueType == true) //如果是值类型 则直接返回
        {
            targetDeepCopyObj = obj;
        }
        else //如果是引用类型的变量
        {
            targetDeepCopyObj = Activator.CreateInstance(targetType); //创建引用对象
            MemberInfo[] memberCollection = obj.GetType().GetMembers(); ///获取该引用类型变量的属性列表

            foreach (MemberInfo member in memberCollection)
            {
                if (member.MemberType == MemberTypes.Field) //如果输入类型的对象则继续调用进行循环 获取引用属性的值
                {
                    FieldInfo field = (FieldInfo)member;
                    object fieldValue = field.GetValue(obj);
                    if (fieldValue is ICloneable)
                    {
                        field.SetValue(targetDeepCopyObj, (fieldValue as ICloneable).Clone());
                    }
                    else
                    {
                        field.SetValue(targetDeepCopyObj, CopyOjbect(fieldValue));
                    }
                }
                else if (member.MemberType == MemberTypes.Property) //如果输入类型的对象则继续调用进行循环 获取引用属性的值
                {
                    PropertyInfo myProperty = (PropertyInfo)member;
                    MethodInfo info = myProperty.GetSetMethod(false);
                    if (info != null)
                    {
                        try
                        {
                            object propertyValue = myProperty.GetValue(obj, null);
                            if (propertyValue is ICloneable)
                            {
                                myProperty.SetValue(targetDeepCopyObj, (propertyValue as ICloneable).Clone(), null);
                            }
                            else
                            {
                                myProperty.SetValue(targetDeepCopyObj, CopyOjbect(propertyValue), null);
                            }
                        }
                        catch (Exception) { }
                    }
                }
            }
        }
        return targetDeepCopyObj;
    }

    /// <summary>
    /// Spawns the "ask" prefab centred on this object with localized question and answer labels.
    /// Each button runs its callback before the optional Destroy; with kill false the dialog stays
    /// up and the caller owns the returned node.
    /// </summary>
    public GameObject setADialog(string des, string answer1, string answer2, dialogCallback1 callback1, dialogCallback2 callback2, bool kill = true)
    {
        var node = setAObject(loadPrefab("ask"), transform, new Vector2(0, 0));
        node.transform.Find("name").GetComponent<TextMeshProUGUI>().text = getLocalString(des);
        node.transform.Find("yes").GetComponentInChildren<TextMeshProUGUI>().text = getLocalString(answer1);
        node.transform.Find("no").GetComponentInChildren<TextMeshProUGUI>().text = getLocalString(answer2);
        node.transform.Find("yes").GetComponent<Button>().onClick.AddListener(delegate
        {
            callback1();
            if (kill)
            {
                Destroy(node);
            }
        });
        node.transform.Find("no").GetComponent<Button>().onClick.AddListener(delegate
        {
            callback2();
            if (kill)
            {
                Destroy(node);
            }
        });
        return node;
    }

    /// <summary>
    /// Places the "tips" prefab 200 units above the parent's anchor, shows the raw string through a
    /// legacy Text, holds it for one second, fades the CanvasGroup over one second and destroys it.
    /// </summary>
    public void showTips(string s, Transform father)
    {
        IEnumerator showTipsC(GameObject node)
        {
            yield return new WaitForSeconds(1);
            node.GetComponent<CanvasGroup>().DOFade(0, 1);
            yield return new WaitForSeconds(1);
            Destroy(node);
        }
        var node = setAObject(loadPrefab("tips"), father, new Vector2(0, 200));
        node.GetComponentInChildren<Text>().text = s;
        StartCoroutine(showTipsC(node));
    }

    /// <summary>
    /// Builds three display strings (thresholds, effects, cooldowns) for yokeConfig[id], tiers
    /// separated by "/". The slot count is yokeNum[1] / yokeNum[0] + 1; with yokeNum {2, 6} that
    /// gives 4 slots and three tiers 2, 4 and 6. level picks which tier is bolded while the others
    /// get the grey colour tag, level 0 greys them all, and combinations not listed leave the slots
    /// null, which concatenate as empty text.
    /// </summary>
    public string[] getYokeDes(int id, int level, bool allLight)
    {
        string[] des = new string[tools.yokeConfig[id].yokeNum[1] / tools.yokeConfig[id].yokeNum[0] + 1];
        switch (level)
        {
            case 0:
                switch (des.Length)
                {
                    case 2:
                        des[0] = "<color=#9f9f9f>";
                        des[1] = "</color>";
                        break;
                    case 3:
                        des[0] = "<color=#9f9f9f>";
                        des[1] = "</color>/<color=#9f9f9f>";
                        des[2] = "</color>";
                        break;
                    case 4:
                        des[0] = "<color=#9f9f9f>";
                        des[1] = "</color>/<color=#9f9f9f>";
                        des[2] = "</color>/<color=#9f9f9f>";
                        des[3] = "</color>";
                        break;
                }
                break;
            case 1:
                switch (des.Length)
                {
                    case 2:
                        des[0] = "<b>";
                        des[1] = "</b>";
                        break;
                    case 3:
                        des[0] = "<b>";
                        des[1] = "</b>/<color=#9f9f9f>";
                        des[2] = "</color>";
                        break;
                    case 4:
                        des[0] = "<b>";
                        des[1] = "</b>/<color=#9f9f9f>";
                        des[2] = "</color>/<color=#9f9f9f>";
                        des[3] = "</color>";
                        break;
                }
                break;
            case 2:
                switch (des.Length)
                {
                    case 3:
                        des[0] = "<color=#9f9f9f>";
                        des[1] = "</color>/<b>";
                        des[2] = "</b>";
                        break;
                    case 4:
                        des[0] = "<color=#9f9f9f>";
                        des[1] = "</color>/<b>";
                        des[2] = "</b>/<color=#9f9f9f>";
                        des[3] = "</color>";
                        break;
                }
                break;
            case 3:
                switch (des.Length)
                {
                    case 4:
                        des[0] = "<color=#9f9f9f>";
                        des[1] = "</color>/<color=#9f9f9f>";
                        des[2] = "</color>/<b>";
                        des[3] = "</b>";
                        break;
                }
                break;
        }
        // Slot i holds the markup placed before tier i and the last slot closes the final tier.
        // With allLight the markup is dropped and only "/" goes between tiers, so yokeNum {2, 6}
        // gives "2/4/6". Tier i reads effect[i + 1] but cd[i], so effect entries start one index
        // later than cd entries.
        string num = "";
        string effect = "";
        string cd = "";
        for (int i = 0; i < des.Length; i++)
        {
            if (allLight)
            {
                if (i != 0 && i != des.Length - 1)
                {
                    num += "/";
                    effect += "/";
                    cd += "/";
                }
            }
            else
            {
                num += des[i];
                effect += des[i];
                cd += des[i];
            }
            if (i != des.Length - 1)
            {
                num += tools.yokeConfig[id].yokeNum[0] * (i + 1);
                effect += tools.yokeConfig[id].effect[(i + 1)];
                cd += tools.yokeConfig[id].cd[(i)];
            }
        }
        return new string[] { num, effect, cd };
    }

    /// <summary>
    /// Shows tutorial step guideNum: positions the highlight and its click catcher, fills the
    /// dialog, and pauses the game through the shared counter. Listeners are cleared first because
    /// the same buttons are reused for every step. guideOn opens the next step before releasing
    /// this step's pause, so the count goes 1, 2, back to 1 across chained steps and only reaches 0
    /// once the final step (next == -1) closes the guide.
    /// </summary>
    public void goGuide(int guideNum)
    {
        guideNode.SetActive(true);
        guideButton.GetComponent<Button>().onClick.RemoveAllListeners();
        guideTalkButton.GetComponent<Button>().onClick.RemoveAllListeners();
        pauseGame(1);
        // With attachUI set, the highlight follows that child of this object: its world position
        // plus pos, its scaled size plus size, its rotation, and a dialog placed relative to its
        // anchoredPosition.
        if (guideConfig[guideNum].attachUI != "")
        {
            Transform attach = transform.Find(guideConfig[guideNum].attachUI);
            guideLight.transform.position = guideButton.transform.position = new Vector2(attach.position.x + guideConfig[guideNum].pos[0], attach.position.y + guideConfig[guideNum].pos[1]);
            RectTransform guideLightRT = guideLight.GetComponent<RectTransform>();
            RectTransform guideButtonRT = guideButton.GetComponent<RectTransform>();
            Vector2 v2 = new Vector2(attach.GetComponent<RectTransform>().sizeDelta.x * attach.GetComponent<RectTransform>().localScale.x + guideConfig[guideNum].size[0], attach.GetComponent<RectTransform>().sizeDelta.y * attach.GetComponent<RectTransform>().localScale.y + guideConfig[guideNum].size[1]);
            guideButtonRT.sizeDelta = v2;
            guideLightRT.sizeDelta = v2;
            guideLight.GetComponent<RectTransform>().rotation = guideButton.GetComponent<RectTransform>().rotation = attach.GetComponent<RectTransform>().rotation;
            guideTalkNode.GetComponent<RectTransform>().anchoredPosition = new Vector2(attach.GetComponent<RectTransform>().anchoredPosition.x + guideConfig[guideNum].talkPos[0], attach.GetComponent<RectTransform>().anchoredPosition.y + guideConfig[guideNum].talkPos[1]);
            // Clicking the highlight itself advances only when the step has no talk button text;
            // otherwise the talk button does.
            if (guideConfig[guideNum].talkButtonText == "")
            {
                guideButton.GetComponent<Button>().onClick.AddListener(delegate { guideOn(); });
            }
        }
        else
        {
            // Without an attach target the config values are used as absolute anchored positions
            // and sizes with no rotation, and only the talk button can get a listener.
            RectTransform guideLightRT = guideLight.GetComponent<RectTransform>();
            RectTransform guideButtonRT = guideButton.GetComponent<RectTransform>();
            Vector2 v2 = new Vector2(guideConfig[guideNum].pos[0], guideConfig[guideNum].pos[1]);
            guideButtonRT.anchoredPosition = v2;
            guideLightRT.anchoredPosition = v2;
            guideButtonRT.sizeDelta = guideLightRT.sizeDelta = new Vector2(guideConfig[guideNum].size[0], guideConfig[guideNum].size[1]);
            guideLight.GetComponent<RectTransform>().rotation = guideButton.GetComponent<RectTransform>().rotation = Quaternion.Euler(0, 0, 0);
            guideTalkNode.GetComponent<RectTransform>().anchoredPosition = new Vector2(guideConfig[guideNum].talkPos[0], guideConfig[guideNum].talkPos[1]);
        }
        guideTalkText.text = getLocalString(guideConfig[guideNum].dialog);
        if (guideConfig[guideNum].talkButtonText != "")
        {
            guideTalkButton.SetActive(true);
            guideTalkButtonText.text = getLocalString(guideConfig[guideNum].talkButtonText);
            guideTalkButton.GetComponent<Button>().onClick.AddListener(delegate { guideOn(); });
        }
        else
        {
            guideTalkButton.SetActive(false);
        }
        // Runs when the player advances: plays the click sound, applies the step's effect, then
        // opens the next step or hides the guide. The step1 to step4 effects store tutorial
        // progress both on startControl and through ES3.Save in its settings. Effect names not
        // listed do nothing.
        void guideOn()
        {
            playAudio("click", false, 1);
            if (guideConfig[guideNum].effect != "")
            {
                switch (guideConfig[guideNum].effect)
                {
                    case "start":
                        transform.Find("start").GetComponent<startControl>().startGame(0);
                        break;
                    case "mapPoint":
                        transform.Find("game").GetComponent<gameControl>().pointMap(1);
                        break;
                    case "buyHuai":
                        transform.Find("game").GetComponent<gameControl>().buyAHuai(0);
                        break;
                    case "enemyMessage":
                        transform.Find("game").GetComponent<gameControl>().closeEnemyMessage();
                        break;
                    case "myHuai":
                        transform.Find("start").GetComponent<startControl>().myHuai();
                        break;
                    case "step1":
                        transform.Find("start").GetComponent<startControl>().guideStep = 1;
                        ES3.Save<int>("guideStep", 1, transform.Find("start").GetComponent<startControl>().settings);
                        break;
                    case "step2":
                        transform.Find("start").GetComponent<startControl>().guideStep = 2;
                        ES3.Save<int>("guideStep", 2, transform.Find("start").GetComponent<startControl>().settings);
                        break;
                    case "step3":
                        transform.Find("start").GetComponent<startControl>().guideStep = 3;
                        ES3.Save<int>("guideStep", 3, transform.Find("start").GetComponent<startControl>().settings);
                        break;
                    case "step4":
                        transform.Find("start").GetComponent<startControl>().guideStep = 4;
                        ES3.Save<int>("guideStep", 4, transform.Find("start").GetComponent<startControl>().settings);
                        break;
                }
            }
            if (guideConfig[guideNum].next != -1)
            {
                goGuide(guideConfig[guideNum].next);
            }
            else
            {
                guideNode.SetActive(false);
            }
            Tools.tools.pauseGame(-1);
        }
    }

    /// <summary>
    /// Picks count values from distinct positions of nums without replacement, in random order;
    /// repeated values in nums can still repeat in the result. Asking for more than nums.Length
    /// logs an error and returns null.
    /// </summary>
    public int[] MyRandom(int[] nums, int count)
    {
        if (count > nums.Length)
        {
            Debug.LogError("要取的个数大于数组长度！");
            return null;
        }
        int[] results = new int[count];
        List<int> list = new List<int>();
        for (int i = 0; i < nums.Length; i++)
        {
            list.Add(i);
        }
        int j;
        // The loop stops once count indices have been removed, so it runs exactly count times; for
        // nums of length 5 and count 2 it ends when 3 indices remain. Random.Range with int bounds
        // excludes the upper bound, so j is always a valid list index.
        for (int i = 0; list.Count > nums.Length - count; i++)
        {
            j = UnityEngine.Random.Range(0, list.Count);
            results[i] = nums[list[j]];
            list.Remove(list[j]);
        }
        return results;
    }

    /// <summary>
    /// Tests whether t's position lies inside go's rect, treated as centred on go's position. Rect
    /// sizes are in a 720-wide reference layout and are converted to pixels with Screen.width /
    /// 720, height included; on a 1440-wide screen a 100-wide rect reaches 100 pixels either side
    /// of centre. go's scale is not applied.
    /// </summary>
    public bool isInArea(Transform t, GameObject go)
    {
        if (t.position.x >= go.transform.position.x - go.GetComponent<RectTransform>().rect.width / 2 * Screen.width / 720)
        {
            if (t.position.x <= go.transform.position.x + go.GetComponent<RectTransform>().rect.width / 2 * Screen.width / 720)
            {
                if (t.position.y >= go.transform.position.y - go.GetComponent<RectTransform>().rect.height / 2 * Screen.width / 720)
                {
                    if (t.position.y <= go.transform.position.y + go.GetComponent<RectTransform>().rect.height / 2 * Screen.width / 720)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Clamps t so its scaled rect stays inside the screen width and inside a band 1280 reference
    /// units tall centred vertically, all converted by Screen.width / 720. On a 1080 by 1920
    /// screen, a 100-wide rect at scale 1 keeps x between 75 and 1005, and the band spans y 0 to
    /// 1920 since 640 * 1080 / 720 = 960. Screen.height / 2 and 640 * Screen.width / 720 are
    /// integer divisions and truncate before the float offsets are added.
    /// </summary>
    public void cantOut(Transform t)
    {
        if (t.position.x < t.GetComponent<RectTransform>().rect.width / 2 * t.localScale.x * Screen.width / 720)
        {
            t.position = new Vector2(t.GetComponent<RectTransform>().rect.width / 2 * t.localScale.x * Screen.width / 720, t.position.y);
        }
        if (t.position.x > Screen.width - t.GetComponent<RectTransform>().rect.width / 2 * t.localScale.x * Screen.width / 720)
        {
            t.position = new Vector2(Screen.width - t.GetComponent<RectTransform>().rect.width / 2 * t.localScale.x * Screen.width / 720, t.position.y);
        }
        if (t.position.y < Screen.height / 2 - 640 * Screen.width / 720 + t.GetComponent<RectTransform>().rect.height / 2 * t.localScale.y * Screen.width / 720)
        {
            t.position = new Vector2(t.position.x, Screen.height / 2 - 640 * Screen.width / 720 + t.GetComponent<RectTransform>().rect.height / 2 * t.localScale.y * Screen.width / 720);
        }
        if (t.position.y > Screen.height / 2 + 640 * Screen.width / 720 - t.GetComponent<RectTransform>().rect.height / 2 * t.localScale.y * Screen.width / 720)
        {
            t.position = new Vector2(t.position.x, Screen.height / 2 + 640 * Screen.width / 720 - t.GetComponent<RectTransform>().rect.height / 2 * t.localScale.y * Screen.width / 720);
        }
    }

    /// <summary>
    /// Shows a localized message, with optional placeholder substitution, 150 units above this
    /// object's centre; alpha is reset to 1 before the one-second hold and one-second fade.
    /// </summary>
    public void showSmallTips(string key, string[] zhuanyiKey = null, string[] zhuanyiText = null)
    {
        IEnumerator showSmallTipsC(GameObject node)
        {
            yield return new WaitForSeconds(1);
            node.GetComponent<CanvasGroup>().DOFade(0, 1);
            yield return new WaitForSeconds(1);
            Destroy(node);
        }
        var node = tools.setAObject(tools.loadPrefab("smallTips"), transform, new Vector2(0, 150));
        node.GetComponent<CanvasGroup>().alpha = 1;
        node.transform.Find("text").GetComponent<TextMeshProUGUI>().text = Tools.tools.getLocalString(key, zhuanyiKey, zhuanyiText);
        StartCoroutine(showSmallTipsC(node));
    }

    /// <summary>
    /// Spawns the skill tip under gc's transform, so gc must be assigned; text and alpha are
    /// applied after one WaitForFixedUpdate, then the tip holds for a second and fades out over
    /// one.
    /// </summary>
    public void showSkillTips(string key)
    {
        IEnumerator showSkillTipsC(GameObject node)
        {
            yield return new WaitForFixedUpdate();
            node.GetComponent<TextMeshProUGUI>().alpha = 1;
            node.GetComponent<TextMeshProUGUI>().text = tools.getLocalString(key);
            yield return new WaitForSeconds(1);
            node.GetComponent<TextMeshProUGUI>().DOFade(0, 1);
            yield return new WaitForSeconds(1);
            Destroy(node);
        }
        var node = tools.setAObject(tools.loadPrefab("skillTips"), gc.transform, new Vector2(0, 230));
        StartCoroutine(showSkillTipsC(node));
    }

    /// <summary>
    /// Replaces both pool dictionaries and pre-creates 10 inactive instances per key, parked far
    /// off screen under bulletPoolFather and marked free. Objects from an earlier pool are not
    /// destroyed here; cleanBulletPool does that. A duplicate key makes Dictionary.Add throw.
    /// </summary>
    public void initBulletPool(string[] key)
    {
        bulletPool = new Dictionary<string, List<GameObject>>();
        bulletLengthPool = new Dictionary<string, List<bool>>();
        for (int j = 0; j < key.Length; j++)
        {
            List<GameObject> poolList = new List<GameObject>();
            List<bool> boolList = new List<bool>();
            for (int i = 0; i < 10; i++)
            {
                var go = setAObject(tools.loadPrefab("bullet/" + key[j]), transform, new Vector2(10000, 10000));
                go.SetActive(false);
                poolList.Add(go);
                boolList.Add(true);
                go.transform.SetParent(bulletPoolFather);
            }
            bulletPool.Add(key[j], poolList);
            bulletLengthPool.Add(key[j], boolList);
        }
    }

    /// <summary>
    /// Hands out the first free pooled bullet for key, activating it and marking the slot taken;
    /// when every slot is taken it instantiates another under this object and appends it as taken,
    /// so the pool only grows. The key must have been passed to initBulletPool. The slot index goes
    /// to initBullet so recycleABullet can free the same slot later.
    /// </summary>
    public bullet getABullet(string key, bool isSelf, int attack, float flySpeed, float angle, bool canCross, float hpMaxDamage, bool canTrack, GameObject father, float dizzyTime, float attackAddPiu = 0)
    {
        bool isNew = false;
        GameObject go = bulletPool[key][0];
        int index = 0;
        for (int i = 0; i < bulletLengthPool[key].Count; i++)
        {
            if (bulletLengthPool[key][i])
            {
                isNew = true;
                bulletLengthPool[key][i] = false;
                go = bulletPool[key][i];
                bulletPool[key][i].SetActive(true);
                index = i;
                break;
            }
        }
        if (!isNew)
        {
            var mygo = setAObject(tools.loadPrefab("bullet/" + key), transform, new Vector2(10000, 10000));
            bulletPool[key].Add(mygo);
            bulletLengthPool[key].Add(false);
            go = mygo;
            index = bulletPool[key].Count - 1;
        }
        var bl = go.AddComponent<bullet>();
        bl.initBullet(key, isSelf, attack, flySpeed, angle, index, gc, canCross, hpMaxDamage, canTrack, father, dizzyTime, attackAddPiu);
        return bl;
    }

    /// <summary>
    /// For a pooled key the bullet is parked off screen, deactivated, its slot marked free by its
    /// stored index, and its Image faded back to full opacity so reuse starts visible; bullets
    /// whose key has no pool are destroyed instead.
    /// </summary>
    public void recycleABullet(string key, bullet go)
    {
        if (bulletLengthPool.ContainsKey(key))
        {
            go.transform.position = new Vector2(10000, 10000);
            go.gameObject.SetActive(false);
            bulletLengthPool[key][go.index] = true;
            go.GetComponent<Image>().DOFade(1f, 0.01f);
        }
        else
        {
            Destroy(go.gameObject);
        }
    }

    /// <summary>
    /// Destroys only the children of bulletPoolFather, so bullets added by getABullet under this
    /// object are not reached, and the dictionaries keep references to destroyed objects;
    /// initBulletPool must run again before getABullet.
    /// </summary>
    public void cleanBulletPool()
    {
        foreach (Transform child in bulletPoolFather)
        {
            Destroy(child.gameObject);
        }
    }
    /// <summary>
    /// Builds a fresh pool of 10 inactive mana balls under manaBallPoolFather, all marked free.
    /// </summary>
    public void initManaBallPool()
    {
        manaBallPool = new List<GameObject>();
        manaBallLengthPool = new List<bool>();
        GameObject mygo;
        bool first = false;
        for (int i = 0; i < 10; i++)
        {
            mygo = setAObject(tools.loadPrefab("manaBall"), transform, new Vector2(10000, 10000));
            mygo.SetActive(false);
            first = true;
            mygo.transform.SetParent(manaBallPoolFather);
            manaBallPool.Add(mygo);
            manaBallLengthPool.Add(first);
        }
    }

    /// <summary>
    /// Same first-free search as getABullet; when the pool is full a new ball is created under
    /// gc.extraGroup and appended as taken. The prefab must already carry a manaBall component,
    /// which is initialised with its slot index for recycling, and initManaBallPool must have run
    /// since the lookup starts from manaBallPool[0].
    /// </summary>
    public manaBall getAManaBall(int num)
    {
        bool isNew = false;
        var go = manaBallPool[0];
        int index = 0;
        for (int i = 0; i < manaBallLengthPool.Count; i++)
        {
            if (manaBallLengthPool[i])
            {
                isNew = true;
                manaBallLengthPool[i] = false;
                go = manaBallPool[i];
                manaBallPool[i].SetActive(true);
                index = i;
                break;
            }
        }
        if (!isNew)
        {
            var mygo = setAObject(tools.loadPrefab("manaBall"), gc.extraGroup, new Vector2(10000, 10000));
            manaBallPool.Add(mygo);
            manaBallLengthPool.Add(false);
            go = mygo;
            index = manaBallPool.Count - 1;
        }
        var mb = go.GetComponent<manaBall>();
        mb.initManaBall(num, gc, index);
        return mb;
    }

    /// <summary>
    /// Parks the ball off screen and frees its slot by index; there is no pool check, so the ball
    /// must come from getAManaBall on the current pool.
    /// </summary>
    public void recycleAManaBall(manaBall go)
    {
        go.transform.position = new Vector2(10000, 10000);
        go.gameObject.SetActive(false);
        manaBallLengthPool[go.index] = true;
    }

    /// <summary>
    /// Destroys only children of manaBallPoolFather and leaves manaBallPool pointing at destroyed
    /// objects until initManaBallPool rebuilds it.
    /// </summary>
    public void cleanManaBallPool()
    {
        foreach (Transform child in manaBallPoolFather)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Looks key up in localConfig and returns the text for the current language, unknown languages
    /// using the en column. A missing key is returned as-is, without substitution. With zhuanyiKey
    /// set, placeholders are replaced through changeString, so zhuanyiText must be at least as
    /// long.
    /// </summary>
    public string getLocalString(string key, string[] zhuanyiKey = null, string[] zhuanyiText = null)
    {
        string s = "";
        if (tools.localConfig.ContainsKey(key))
        {
            switch (tools.language)
            {
                case "sch":
                    s = tools.localConfig[key].sch;
                    break;
                case "tch":
                    s = tools.localConfig[key].tch;
                    break;
                case "en":
                    s = tools.localConfig[key].en;
                    break;
                case "jp":
                    s = tools.localConfig[key].jp;
                    break;
                default:
                    s = tools.localConfig[key].en;
                    break;
            }
            if (zhuanyiKey != null)
            {
                s = changeString(s, zhuanyiKey, zhuanyiText);
            }
        }
        else
        {
            s = key;
        }
        return s;
    }

    /// <summary>
    /// Maps codes 0 to 12 to fixed hex colours; the success flag of TryParseHtmlString is not
    /// checked, so any other code returns whatever that call leaves in c.
    /// </summary>
    public Color getColor(int color)
    {
        Color c = new Color();
        string htmlString = "";
        switch (color)
        {
            case 0://黑
                htmlString = "#130c0e";
                break;

            case 1://红
                htmlString = "#ef4136";
                break;

            case 2://深红
                htmlString = "#aa2116";
                break;

            case 3://紫
                htmlString = "#594c6d";
                break;

            case 4://湖蓝
                htmlString = "#33a3dc";
                break;

            case 5://蓝
                htmlString = "#1b315e";
                break;

            case 6://绿
                htmlString = "#006c54";
                break;

            case 7://黄绿
                htmlString = "#b7ba6b";
                break;

            case 8://墨绿
                htmlString = "#7f7522";
                break;

            case 9://土黄
                htmlString = "#b69968";
                break;

            case 10://黄
                htmlString = "#fdb933";
                break;

            case 11://橙
                htmlString = "#b76f40";
                break;

            case 12://灰
                htmlString = "#d1c7b7";
                break;
        }
        ColorUtility.TryParseHtmlString(htmlString, out c);
        return c;
    }

    /// <summary>
    /// Returns the index of the first largest element, since only a strictly greater value moves
    /// it; an empty array throws on arr[0].
    /// </summary>
    public static int MaxIndex<T>(T[] arr) where T : IComparable<T>
    {
        int index = 0;
        T value = arr[0];
        for (int i = 1; i < arr.Length; i++)
        {
            if (arr[i].CompareTo(value) > 0)
            {
                value = arr[i];
                index = i;
            }
        }
        return index;
    }

    /// <summary>
    /// Adds p to the pause count; any positive count freezes time, and reaching zero or below
    /// resets the count to 0 and restores timeScaleBase. Two +1 calls and one -1 leave the game
    /// paused at 1; the second -1 resumes it.
    /// </summary>
    public void pauseGame(int p)
    {
        pauseCount += p;
        if (pauseCount > 0)
        {
            Time.timeScale = 0;
        }
        else
        {
            pauseCount = 0;
            Time.timeScale = timeScaleBase;
        }
    }


    /// <summary>
    /// 相机抖动
    /// </summary>
    public void shakeCamera()
    {
        // DOTween shake over 1 second with strength 3, vibrato 10 and randomness 90; Camera.main
        // must exist.
        Camera.main.DOShakePosition(1, 3, 10, 90);
    }
}
