/*
 * Runs the start screen. Start loads the saved counters and the mission list through ES3, and
 * seeds the missions from tools.missionConfig when none are saved. It then fills the counter texts
 * and the book of huaiConfig entries, starts the looping homeBgm, and opens guide 0 while
 * guideStep is still 0. startGame hides this object and passes the chosen mode to gc, and
 * changeMeat saves meat and refreshes the texts after each change. playAds shows a rewarded video
 * and runs its callback only when the video finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using TMPro;

public class startControl : MonoBehaviour
{
    public Tools tools;
    public gameControl gc;
    public ES3Settings settings;
    public int haveSaveData = -1;
    public int stepNumHigh, stepNumNow, endlessHigh, guideStep, meat;
    public List<int[]> mission = new List<int[]>();
    public float huaiHealthDamageRatio = 1;
    public float sfxVolume = 1;
    public float bgmVolume = 1;
    public AudioSource homeBgm;
    public GameObject askNode;
    public TextMeshProUGUI askDes;
    public GameObject bookNode;
    public Transform bookContent;
    public GameObject bookHuai;
    public TextMeshProUGUI meatText, stepNumHighText, endlessHighText;

    void Start()
    {
        settings = new ES3Settings();
        haveSaveData = ES3.Load<int>("haveSaveData", -1);
        stepNumHigh = ES3.Load<int>("stepNumHigh", 0);
        endlessHigh = ES3.Load<int>("endlessHigh", 0);
        guideStep = ES3.Load<int>("guideStep", 0);
        meat = ES3.Load<int>("meat", 0);
        mission = ES3.Load("mission", new List<int[]>());
        if (mission.Count == 0)
        {
            foreach (missionMeta m in tools.missionConfig.Values)
            {
                // Entry order follows missionConfig.Values, so an entry matches its config only by
                // position; each entry copies effect[0] and effect[1], and its third value starts
                // at 0.
                mission.Add(new int[3] { m.effect[0], m.effect[1], 0 });
            }
            ES3.Save("mission", mission, settings);
        }
        refreshMainMessage();
        initBook();
        homeBgm = tools.playAudio("homeBgm", true, bgmVolume);
        if (guideStep == 0)
        {
            tools.goGuide(0);
        }
    }

    public void startGame(int gm)
    {
        tools.playAudio("click", false, sfxVolume);
        this.gameObject.SetActive(false);
        // A run starts at the best step reached so far, not at 0.
        stepNumNow = stepNumHigh;
        gc.startGame(gm);
    }

    public void changeMeat(int type, int num)
    {
        switch (type)
        {
            case 0:
                // Spending clamps at zero: meat 3 and num 5 give 0. Any other type value changes
                // nothing, but meat is still saved and the texts refreshed.
                meat = meat >= num ? meat - num : 0;
                break;
            case 1:
                meat += num;
                break;
        }
        ES3.Save("meat", meat, settings);
        refreshMainMessage();
    }

    public void refreshMainMessage()
    {
        meatText.text = meat.ToString();
        stepNumHighText.text = stepNumHigh.ToString();
        endlessHighText.text = endlessHigh.ToString();
    }

    public void initBook()
    {
        // Old entries are removed first so repeated calls do not stack copies.
        foreach (Transform child in bookContent)
        {
            Destroy(child.gameObject);
        }
        foreach (huaiMeta h in tools.huaiConfig.Values)
        {
            // An entry with unlock 5 appears once stepNumHigh reaches 5.
            if (h.unlock <= stepNumHigh)
            {
                GameObject go = Instantiate(bookHuai, bookContent);
                go.SetActive(true);
                go.GetComponentInChildren<TextMeshProUGUI>().text = tools.getLocalString(h.huaiName);
            }
        }
    }

    public void myHuai()
    {
        tools.playAudio("click", false, sfxVolume);
        bookNode.SetActive(true);
    }

    public void playAds(Tools.DelegateDone callback)
    {
        Advertisement.Show("rewardedVideo", new ShowOptions
        {
            resultCallback = delegate (ShowResult result)
            {
                // A skipped or failed ad runs no callback.
                if (result == ShowResult.Finished)
                {
                    callback();
                }
            }
        });
    }
}
