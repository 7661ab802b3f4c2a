// Test helper: each test loads host/scene.json into a new world with its own save folder,
// and drives it with the host's input (click, down, up, drag, frames).
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Play
{
    // A new world; save, when given, writes the save file (ES3) before the scene starts.
    public static void Start(Action save = null)
    {
        World.Reset();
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
            save?.Invoke();
        });
    }

    // A new run in mode gm, the start-of-run ad declined.
    public static void NewRun(int gm = 0)
    {
        StartPastGuide();
        Click(gm == 0 ? "start/map" : "start/endless");
        Click("game/startAds/no");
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
    public static bool Active(string path) => World.Find(path) != null && World.Find(path).activeInHierarchy;

    public static string Text(string path)
    {
        GameObject go = Find(path);
        return go.GetComponent<UnityEngine.UI.Text>()?.text ?? go.GetComponent<TMPro.TextMeshProUGUI>()?.text;
    }

    public static gameControl Game => Find("game").GetComponent<gameControl>();
    public static startControl Home => Find("start").GetComponent<startControl>();

    public static T Saved<T>(string key) => ES3.Load<T>(key);

    // No script threw since the world began.
    public static void NoErrors() => Assert.True(World.errors.Count == 0, string.Join(Environment.NewLine, World.errors));
}
