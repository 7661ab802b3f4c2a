/*
 * Checks that a past-guide launch with saved records shows the start screen, both high scores, the
 * home music and all 50 huai configs.
 */
using Xunit;

public class LaunchTests
{
    [Fact]
    public void LaunchShowsTheStartScreenWithItsMusicAndRecords()
    {
        Play.StartPastGuide(() =>
        {
            ES3.Save("stepNumHigh", 3, new ES3Settings());
            ES3.Save("endlessHigh", 7, new ES3Settings());
        });

        Assert.True(Play.Active("start"));
        Assert.Equal("3", Play.Text("start/stepHigh"));
        Assert.Equal("7", Play.Text("start/endlessHigh"));
        Assert.True(Play.Home.homeBgm.isPlaying);
        Assert.Equal(50, Tools.tools.huaiConfig.Count);
        Play.NoErrors();
    }
}
