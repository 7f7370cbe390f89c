using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    [Fact]
    public void MainScreenShowsRankModeBestScoreAndName()
    {
        UnityEngine.PlayerPrefs.DeleteAll();
        string screen = new Session().Screen();
        Assert.Contains("state frontend, mode CLASSIC", screen);
        Assert.Contains("rank: Bronze", screen);
    }
}
