/*
 * Plays Classic and Battle matches from a fresh start and checks what follows them: the rank-up
 * screen, the move to the next map's home scene, a pulse highlight that eases out and removes
 * itself, results and level order kept in PlayerPrefs across new Sessions, and the lines the
 * analytics, Facebook and advertising stubs write to the captured log. Every expectation rests on
 * the fixed drags and waits that Play's Start, Do and PlayLanes send.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class AfterMatchTests : Play
{
    [Fact]
    public void AfterAClassicWinTheRankUpScreenLeadsToTheNextMapsHome()
    {
        Start();
        PlayLanes();
        Assert.Contains("rankUpText: Rank Up!", Do("tap continueButton"));
        // 3.5 s of game time lets the rank screen show the new rank and the unlocked map; this
        // first Classic win is expected to take Bronze to Bronze 2.
        string rankUp = Do("wait 3.5");
        Assert.Contains("newRank: Bronze 2", rankUp);
        Assert.Contains("newMap: New map unlocked!", rankUp);
        Assert.Contains("[continueButtonRankScreen]", rankUp);
        // Continuing from the rank screen is expected to load Home2, the second map's home, with
        // the level shown as 2.
        string home = Do("tap continueButtonRankScreen", "wait 1");
        Assert.Equal("Home2", Engine.SceneName);
        Assert.Contains("state frontend, mode CLASSIC", home);
        Assert.Contains("level: 2", home);
        Assert.Contains("RankHighlightFX(Clone)", string.Join(",", Object.FindObjectsOfType<ParticleSystem>().Select(p => p.name)));
        // Single() demands exactly one pulse. After 1.5 s it must still exist, and 2 s later it
        // must be gone and back at scale one, as UIPulse.Remove's ease back and Destroy leave it.
        UIPulse pulse = Object.FindObjectsOfType<UIPulse>().Single();
        Do("wait 1.5");
        Assert.True(pulse);
        Do("wait 2");
        Assert.Empty(Object.FindObjectsOfType<UIPulse>());
        // The stub Vector3's Equals uses a 1e-5 tolerance, so a scale that ends a hair off one
        // still passes.
        Assert.Equal(Vector3.one, pulse.transform.localScale);
        // No interstitial is expected after the first match; one is expected only after the second
        // one below.
        Assert.DoesNotContain("Advertising: interstitial", Log.ToString());

        // 66 s covers the countdown and the minute of play; the 4 s wait lets the rank screen
        // finish before its continue button is tapped.
        Do("tap startButton", "wait 66", "tap continueButton", "wait 4");
        Do("tap continueButtonRankScreen", "wait 1");
        Assert.Contains("Advertising: interstitial requested, none here", Log.ToString());
        Assert.Contains("GameAnalytics.NewDesignEvent advertising:interstitial:closed", Log.ToString());
        Assert.Equal("frontend", Game.CurrentState);
    }

    [Fact]
    public void ClassicResultsMoveTheExtraPercentageAndAreKeptAcrossStarts()
    {
        Start();
        Do("tap startButton", "wait 64");
        // The stored results begin with the player's position counted from 0; 5 is the last of
        // six, as the player never steers.
        Assert.StartsWith("5.", PlayerPrefs.GetString("PreviousClassicResults"));
        Do("tap continueButton", "wait 1");
        // Last place lowers the extra percentage from its starting 0.1 to 0.
        Assert.Contains("Previous extra score percentage: 0.1 new: 0\n", Log.ToString());
        Do("tap startButton", "wait 64");
        Start();
        // After a second match and a new Start, both results are read back and the lowered
        // percentage stays at 0.
        Assert.Equal(0f, Game.GetCheatExtraPercentage());
        Assert.Equal(2, Game.PreviousClassicResults.Count);
    }

    [Fact]
    public void LevelBestScoresAndLevelOrderAreKeptAcrossStarts()
    {
        Start();
        PlayLanes();
        int best = Game.Score;
        // A new Session on the kept PlayerPrefs must still show level 2 on Home2 and the first
        // map's best Classic score.
        string restarted = Start();
        Assert.Contains("level: 2", restarted);
        Assert.Equal("Home2", Engine.SceneName);
        Assert.Equal(best, Game.BestScores[EGameMode.CLASSIC][0]);

        PlayerPrefs.DeleteAll();
        // LevelOrder lists maps by index; "1,0" puts the second map first, so a fresh level 1
        // already opens Home2.
        PlayerPrefs.SetString("LevelOrder", "1,0");
        PlayerPrefs.Save();
        Assert.Contains("level: 1", Start());
        Assert.Equal("Home2", Engine.SceneName);
    }

    [Fact]
    public void OutsideServicesHearOfProgressionLevelsAndAds()
    {
        Start();
        PlayLanes();
        Do("tap continueButton", "wait 4", "tap continueButtonRankScreen", "wait 1");
        // A Battle match with no steering is expected to end in a Fail progression event.
        Do("tap gameModesButton", "tap modeButton 3", "tap startButton", "wait 64", "tap continueButton", "wait 1");
        string log = Log.ToString();
        Assert.Contains("GameAnalytics.NewProgressionEvent Start CLASSIC", log);
        Assert.Contains("GameAnalytics.NewProgressionEvent Complete CLASSIC", log);
        Assert.Contains("FB.LogAppEvent fb_mobile_level_achieved fb_level=1", log);
        Assert.Contains("GameAnalytics.NewProgressionEvent Start BATTLE", log);
        Assert.Contains("GameAnalytics.NewProgressionEvent Fail BATTLE", log);
        // Shown and closed must be adjacent lines, as NoAdsProvider reports both in the same call.
        Assert.Contains("GameAnalytics.NewDesignEvent advertising:interstitial:shown\nGameAnalytics.NewDesignEvent advertising:interstitial:closed", log);
    }
}
