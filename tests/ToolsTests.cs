/*
 * Checks the Tools helpers both inside a played run and through direct calls: shop cap colours,
 * plane dragging, pausing, camera shake, string key replacement, random picks and shuffles, the
 * colour table, object copying, area tests and Easy Save 2 user types. Each test that reads
 * Tools.tools first starts a game with Play.NewRun or Play.StartPastGuide. changeString is static,
 * so its theory needs no game. Colours are compared through Rgb against the Colors table, indexed
 * by colour id.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ToolsTests
{
    // Tools.getColor's colours, by colour id 0..12.
    static readonly int[] Colors = { 0x130c0e, 0xef4136, 0xaa2116, 0x594c6d, 0x33a3dc, 0x1b315e, 0x006c54, 0xb7ba6b, 0x7f7522, 0xb69968, 0xfdb933, 0xb76f40, 0xd1c7b7 };

    /// <summary>
    /// Splits a 0xRRGGBB integer into red, green and blue bytes scaled to 0..1; for example
    /// 0x0000ff gives (0, 0, 1).
    /// </summary>
    static Color Rgb(int c) => new Color((c >> 16) / 255f, ((c >> 8) & 255) / 255f, (c & 255) / 255f);

    [Fact]
    public void ShopCapsFightPlanePauseAndCameraUseTheHelpers()
    {
        Play.NewRun();
        Play.Click("game/map/points/mapPoint1");
        Play.Wait(3);
        // The shop has five slots. A negative id marks an empty slot, which has no cap colour to
        // check.
        for (int i = 0; i < 5; i++)
        {
            int id = Play.Find("game/business/shop" + i).GetComponent<headControl>().id;
            if (id >= 0)
            {
                Assert.Equal(Rgb(Colors[Tools.tools.huaiConfig[id].color]), Play.Find("game/business/shop" + i + "/cap").GetComponent<Image>().color);
            }
        }

        Play.Click("game/business/next");
        Play.Click("ask/yes");
        Play.Wait(2);
        Play.Click("game/enemyMessage/close");
        // The drag goes far past the screen, and the plane ends at (65, 1215).
        Play.Drag("game/fight/plane", -300, 2000);
        Assert.Equal(new Vector3(65, 1215), Play.Find("game/fight/plane").transform.position);

        Play.Click("game/pause");
        Assert.Equal(0, Time.timeScale);
        // The enemy timer must not move while the game is paused for a second.
        float sch = Play.Game.commonEnemySch;
        Play.Wait(1);
        Assert.Equal(sch, Play.Game.commonEnemySch);
        Play.Click("game/paused/continue");
        Assert.Equal(1, Time.timeScale);

        Transform camera = Play.Find("camera").transform;
        Vector3 home = camera.position;
        // Shaking moves the camera, and it is back at its start point by 1.1 seconds.
        Tools.tools.shakeCamera();
        Play.Wait(0.5f);
        Assert.NotEqual(home, camera.position);
        Play.Wait(0.6f);
        Assert.Equal(home, camera.position);
        Play.NoErrors();
    }

    [Fact]
    public void PauseGameCountsNestedPausesAndNeverGoesBelowZero()
    {
        Play.StartPastGuide();
        Tools tools = Tools.tools;
        tools.timeScaleBase = 1.5f;
        // Pauses nest: after two +1 calls a single -1 keeps time stopped, and the second -1
        // restores timeScaleBase, 1.5.
        tools.pauseGame(1);
        tools.pauseGame(1);
        tools.pauseGame(-1);
        Assert.Equal(0, Time.timeScale);
        tools.pauseGame(-1);
        Assert.Equal(1.5f, Time.timeScale);
        // An extra -1 leaves pauseCount at 0 rather than -1, so the next +1 pauses at once.
        tools.pauseGame(-1);
        Assert.Equal(0, tools.pauseCount);
        Assert.Equal(1.5f, Time.timeScale);
        tools.pauseGame(1);
        Assert.Equal(0, Time.timeScale);
    }

    [Theory]
    [InlineData("a{0}b", new[] { "{0}" }, new[] { "X" }, "aXb")]
    [InlineData("{1} then {0}", new[] { "{0}", "{1}" }, new[] { "1", "2" }, "2 then 1")]
    [InlineData("{0}", new[] { "{0}" }, new[] { "" }, "")]
    [InlineData("no key", new[] { "{0}" }, new[] { "X" }, "no key")]
    public void ChangeStringPutsEachValueInPlaceOfItsKey(string ori, string[] keys, string[] values, string result)
    {
        Assert.Equal(result, Tools.changeString(ori, keys, values));
    }

    [Fact]
    public void PickingSortingColouringAndCopyingHelpers()
    {
        Play.StartPastGuide();
        Tools tools = Tools.tools;
        // getIndex returns the first match among duplicates and -1 when there is no match.
        // MaxIndex returns the first of equal maxima and also takes a float array.
        Assert.Equal(2, tools.getIndex(7, new[] { 1, 3, 7, 7 }));
        Assert.Equal(-1, tools.getIndex(5, new[] { 1, 3 }));
        Assert.Equal(1, Tools.MaxIndex(new[] { 2, 9, 4, 9 }));
        Assert.Equal(0, Tools.MaxIndex(new[] { 5f }));

        // MyRandom picks three distinct values from the array, and returns null when asked for
        // more than the array holds.
        int[] picked = tools.MyRandom(new[] { 10, 20, 30, 40, 50 }, 3);
        Assert.Equal(3, new HashSet<int>(picked).Count);
        Assert.All(picked, p => Assert.Contains(p, new[] { 10, 20, 30, 40, 50 }));
        Assert.Null(tools.MyRandom(new[] { 1 }, 2));
        List<int> sorted = Tools.RandomSortList(new List<int> { 1, 2, 3, 4, 5 });
        sorted.Sort();
        Assert.Equal(new List<int> { 1, 2, 3, 4, 5 }, sorted);
        Assert.Contains(Enumerable.Range(0, 50).Select(i => Tools.RandomSortList(new List<int> { 1, 2, 3, 4, 5 })), l => l[4] != 1);

        for (int i = 0; i < Colors.Length; i++)
        {
            Assert.Equal(Rgb(Colors[i]), tools.getColor(i));
        }

        // The copy keeps equal values, but its effect is a separate object, so changing one leaves
        // the config alone.
        huaiMeta copy = (huaiMeta)tools.CopyOjbect(tools.huaiConfig[3]);
        Assert.Equal(tools.huaiConfig[3].huaiName, copy.huaiName);
        Assert.Equal(tools.huaiConfig[3].effect, copy.effect);
        Assert.NotSame(tools.huaiConfig[3].effect, copy.effect);

        GameObject area = Play.Find("game/business/rest0");
        Transform head = Play.Find("game/business/rest1/head").transform;
        // A head placed on the area's right edge counts as inside; one unit further it is outside.
        head.position = area.transform.position + new Vector3(area.GetComponent<RectTransform>().rect.width / 2, 0);
        Assert.True(tools.isInArea(head, area));
        head.position += new Vector3(1, 0);
        Assert.False(tools.isInArea(head, area));
    }

    [Fact]
    public void EasySave2UserTypesKeepTheirValuesThroughAStream()
    {
        Play.StartPastGuide();
        LineRenderer line = new GameObject("line").AddComponent<LineRenderer>();
        line.startWidth = 0.5f;
        line.endWidth = 2;
        line.startColor = new Color(1, 0, 0, 0.5f);
        line.positionCount = 2;
        line.SetPositions(new[] { new Vector3(1, 2, 3), new Vector3(-4, 5, 0) });
        line.loop = true;
        line.sortingLayerName = "top";
        line.sortingOrder = 7;
        line.probeAnchor = Play.Find("camera").transform;
        RectTransform rect = (RectTransform)new GameObject("rect").transform;
        rect.hideFlags = (HideFlags)2;
        Text text = new GameObject("text").AddComponent<Text>();
        text.alignment = (TextAnchor)4;
        text.verticalOverflow = (VerticalWrapMode)1;
        text.fontStyle = (FontStyle)3;

        // The three user types write to one stream, which is rewound and read back in the same
        // order; reading in any other order would mismatch the types.
        MemoryStream stream = new MemoryStream();
        ES2Writer writer = new ES2Writer(stream);
        new ES2UserType_UnityEngineLineRenderer().Write(line, writer);
        new ES2UserType_UnityEngineRectTransform().Write(rect, writer);
        new ES2UserType_UnityEngineUIText().Write(text, writer);
        stream.Position = 0;
        ES2Reader reader = new ES2Reader(stream);
        LineRenderer line2 = (LineRenderer)new ES2UserType_UnityEngineLineRenderer().Read(reader);
        RectTransform rect2 = (RectTransform)new ES2UserType_UnityEngineRectTransform().Read(reader);
        Text text2 = (Text)new ES2UserType_UnityEngineUIText().Read(reader);

        Assert.NotSame(line, line2);
        Assert.Equal((0.5f, 2f, new Color(1, 0, 0, 0.5f), true, "top", 7), (line2.startWidth, line2.endWidth, line2.startColor, line2.loop, line2.sortingLayerName, line2.sortingOrder));
        Vector3[] points = new Vector3[line2.positionCount];
        line2.GetPositions(points);
        Assert.Equal(new[] { new Vector3(1, 2, 3), new Vector3(-4, 5, 0) }, points);
        // probeAnchor comes back as the same camera transform, not a new object.
        Assert.Same(line.probeAnchor, line2.probeAnchor);
        Assert.Equal((HideFlags)2, rect2.hideFlags);
        // horizontalOverflow is never set, so it must come back as 0.
        Assert.Equal(((TextAnchor)4, (HorizontalWrapMode)0, (VerticalWrapMode)1, (FontStyle)3), (text2.alignment, text2.horizontalOverflow, text2.verticalOverflow, text2.fontStyle));
        Play.NoErrors();
    }
}
