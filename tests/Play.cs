// Test helper: each test loads host/scene.json into a new world with its own save folder,
// and drives it with the host's input (click, down, up, drag, frames).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// World, Time.timeScale and ES3's folder are shared statics, which is why test parallelization is
/// turned off above.
/// </summary>
static class Play
{
    // A new world; save, when given, writes the save file (ES3) before the scene starts.
    public static void Start(Action save = null)
    {
        World.Reset();
        // A new folder per start means no save carries over between tests. save runs after this
        // line so it writes to the new folder, and before Load so the scene reads what it wrote.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "huai-tests", Guid.NewGuid().ToString("N"));
        save?.Invoke();
        World.Load(Path.Combine(AppContext.BaseDirectory, "scene.json"));
    }

    // A player past the guide, on the start screen.
    public static void StartPastGuide(Action save = null)
    {
        Start(() =>
        {
            ES3.Save("guideStep", 4, new ES3Settings());
            // save runs after guideStep is written, so it can replace guideStep too.
            save?.Invoke();
        });
    }

    // A new run in mode gm, the start-of-run ad declined; save, when given, writes over the save first.
    public static void NewRun(int gm = 0, Action save = null)
    {
        StartPastGuide(save);
        // gm 0 is map mode, and any other value is endless.
        Click(gm == 0 ? "start/map" : "start/endless");
        Click("game/startAds/no");
    }

    // Saves a run in map mode: 10 coins, LV1, 100/100 hull, on a three-point map (start, a fight, the boss),
    // nothing on the plane or in the rest slots; each (key, value) given replaces the default of that key.
    public static void SaveRun(params (string key, object value)[] changes)
    {
        // An empty slot is {-1, -1}.
        int[][] empty(int n) => Enumerable.Range(0, n).Select(i => new[] { -1, -1 }).ToArray();
        var all = new Dictionary<string, object>
        {
            ["haveSaveData"] = 0, ["coinNum"] = 10, ["saveStepNum"] = 0, ["level"] = 1, ["expNow"] = 0, ["universeNum"] = 1,
            ["planeBloodNow"] = 100, ["planeBloodMax"] = 100, ["enemyBossHandPool"] = new[] { 0 }, ["enemyBossPassivePool"] = new[] { 13 },
            ["eventPool"] = new[] { 0 }, ["wingPainting"] = new[] { -1, -1 }, ["enemyHandBossIndex"] = 0, ["enemyPassiveBossIndex"] = 0,
            ["eventIndex"] = 0, ["allPointNum"] = 3, ["mapMessage"] = new[] { new[] { 0, -550, -1 }, new[] { 0, 0, 2 }, new[] { 0, 550, 0 } },
            ["mapConnect"] = new[] { new[] { 1 }, new[] { 2 } }, ["mapPlanePosition"] = 0, ["universeStepNum"] = 0, ["planeHuai"] = empty(6),
            ["restHuai"] = empty(5), ["shopHuai"] = new[] { 0, 0, 0, 0, 0 }, ["wingEffect"] = new int[0][], ["ticket"] = new int[0][],
            ["haveAdsReborn"] = false, ["lockShopState"] = false, ["mapPointInteractable"] = new[] { true, true, true }, ["growStep"] = 0,
            ["commonGroupEnemyNum"] = 3, ["planeSide"] = new int[6][], ["restSide"] = new int[5][],
        };
        foreach ((string key, object value) in changes)
        {
            // A later duplicate key wins over an earlier one.
            all[key] = value;
        }
        foreach (KeyValuePair<string, object> kv in all)
        {
            // Every key is written, so no run value from the defaults is left unset.
            ES3.Save(kv.Key, kv.Value, new ES3Settings());
        }
    }

    public static GameObject Find(string path)
    {
        GameObject go = World.Find(path);
        Assert.True(go != null, "no object " + path);
        return go;
    }

    public static void Click(string path) => Assert.True(World.Click(Find(path)), "click not taken: " + path);
    public static void Down(string path) => Assert.True(World.Down(Find(path)), "down not taken: " + path);
    public static void Up(string path) => Assert.True(World.Up(Find(path)), "up not taken: " + path);
    public static void Drag(string path, float x, float y) => Assert.True(World.Drag(Find(path), new Vector2(x, y)), "drag not taken: " + path);
    public static void Wait(float seconds) => World.Wait(seconds);
    /// <summary>
    /// Unlike Find, this returns false for a missing object instead of failing the test.
    /// </summary>
    public static bool Active(string path) => World.Find(path) != null && World.Find(path).activeInHierarchy;

    public static string Text(string path)
    {
        GameObject go = Find(path);
        // The text comes from a UI Text first, then from TextMeshPro. It is null when the object
        // has neither.
        return go.GetComponent<UnityEngine.UI.Text>()?.text ?? go.GetComponent<TMPro.TextMeshProUGUI>()?.text;
    }

    public static gameControl Game => Find("game").GetComponent<gameControl>();
    public static startControl Home => Find("start").GetComponent<startControl>();

    /// <summary>
    /// Reads from the folder set by the latest Start.
    /// </summary>
    public static T Saved<T>(string key) => ES3.Load<T>(key);

    // No script threw since the world began.
    public static void NoErrors() => Assert.True(World.errors.Count == 0, string.Join(Environment.NewLine, World.errors));
}
