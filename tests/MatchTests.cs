/*
 * Checks Classic, Solo and Battle matches from the start tap to their end screens, steering the
 * player with drags and Play's hunting helpers and reading the screen text the host prints. Best
 * scores are then checked in PlayerPrefs, where CLASSIC0 and SOLO0 hold each mode's best.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MatchTests : Play
{
    [Fact]
    public void StartingAMatchLoadsTheMapSpawnsAndCountsDown()
    {
        Start();
        string loading = Do("tap startButton");
        Assert.Contains("tip: Tip: bigger characters mow smaller ones head-on", loading);
        Assert.Contains("loadingScreenInfo: Mow the most in time, mow the smaller ones", loading);
        // One second loads Map1 and shows the first countdown step, 3; after 3 more the clock
        // reads 00:59, so the minute starts only after the countdown.
        string countdown = Do("wait 1");
        Assert.Equal("Map1", Engine.SceneName);
        Assert.Contains("state game, mode CLASSIC", countdown);
        Assert.Contains("startCountdown: 3", countdown);
        Assert.Equal(6, Game.AllCharacters.Count);
        // EnemiesInfo.txt is read from the test output folder; each enemy's name must appear in it
        // followed by a line break.
        string names = System.IO.File.ReadAllText(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources", "EnemiesInfo.txt"));
        Assert.All(Game.AllCharacters.Where(c => c != Game.Player), c => Assert.Contains(c.CharacterName + "\n", names));
        Assert.Contains("remainingTime: 00:59", Do("wait 3"));
        // drag 300 0 points the player along +x; drag 0 0 then leaves the heading as it was, so
        // forward stays near (1, 0, 0).
        Do("drag 300 0", "wait 1", "drag 0 0", "wait 1");
        Assert.True(Game.Player.transform.forward.x > 0.99f);
    }

    [Fact]
    public void ClassicMatchScoresLevelsUpAndEndsWithTheLeaderboard()
    {
        Start();
        // Hunt stops once the state leaves game, so the collected text spans the whole match down
        // to Time Up.
        string match = Do("tap startButton", "wait 3") + Hunt();
        Assert.Contains("kills: Kills: 0", match);
        Assert.Contains("levelUp: Level Up!", match);
        Assert.Contains("consecutiveKillsText: First blood!", match);
        Assert.Contains("kills: Kills: 1", match);
        Assert.Contains("warningSecondsText: 10s", match);
        Assert.Contains("finalCountdown: 00:05", match);
        Assert.Contains("timeUpText: Time Up!", match);
        string end = Session.Screen();
        Assert.Contains("state end, mode CLASSIC", end);
        int score = Game.Score;
        // Hunting is expected to leave the player first; row 6 is the last of the six characters.
        Assert.Contains("playerInfo: 1 - " + score + " pts Player", end);
        Assert.Contains("playerInfo: 6 - ", end);
        Assert.Equal(score, PlayerPrefs.GetFloat("CLASSIC0"));
        Assert.Equal(1, PlayerPrefs.GetInt("Level"));
    }
}

public class ModeTests : Play
{
    [Fact]
    public void SoloMatchShowsCompletionAndEndsCompletedOrTimeUp()
    {
        Start();
        Do("tap gameModesButton", "tap modeButton 2");
        Assert.Contains("mapCompletionPercentage: 0.00 %", Do("tap startButton", "wait 3.5"));
        Assert.Single(Game.AllCharacters);
        string mowing = Do("drag 300 0", "wait 5");
        Assert.Matches("mapCompletionPercentage: 0\\.[1-9]\\d %", mowing);
        // Setting the mowed count one short of the map total lets the next mown object complete
        // the map within half a second instead of mowing all of it.
        Game.NumberMowedObjects = Game.TotalObjectsMap - 1;
        string end = Do("wait 0.5");
        Assert.Contains("state end, mode SOLO", end);
        Assert.Contains("timeUpText: Completed!", end);
        Assert.Contains("mapCompletionEndPercentage: 100.00 %", Do("wait 2"));
        // SOLO0 stores the whole map as 1.
        Assert.Equal(1f, PlayerPrefs.GetFloat("SOLO0"));

        Start();
        Do("tap gameModesButton", "tap modeButton 2");
        // Steering along +z for 62 s is expected to run out the clock without completing the map;
        // the earlier 100 % must still be the best shown.
        string timeUp = Do("tap startButton", "wait 3.5", "drag 0 300", "wait 62");
        Assert.Contains("timeUpText: Time Up!", timeUp);
        Assert.Contains("selectedModeScore: Best: 100.00 %", Do("tap continueButton", "wait 1"));
    }

    [Fact]
    public void BattleEndsEatenWhenThePlayerIsMowed()
    {
        Start();
        string match = Do("tap gameModesButton", "tap modeButton 3", "tap startButton", "wait 5");
        Assert.Contains("remainingPlayers: Players: 6", match);
        Assert.Contains("playerInfo: Level 1 - Player", match);
        string end = Do("wait 60");
        Assert.Contains("timeUpText: Eaten", end);
        Assert.Contains("playerRank: 6th", end);
        // The mower's name is cut from the text after levelEndMowerName: up to the line end and
        // must match the character the game recorded.
        Assert.Equal(Game.PlayerMowedBy.CharacterName, end.Split("levelEndMowerName: ")[1].Split('\n')[0]);
    }

    [Fact]
    public void BattleEndsInVictoryWhenEveryEnemyIsMowed()
    {
        Start();
        string match = PlayBattleHunt();
        Assert.Contains("remainingPlayers: Players: 2", match);
        string end = Session.Screen();
        Assert.Contains("timeUpText: Victory", end);
        Assert.Contains("playerRank: 1st", end);
        // Victory needs all five enemies listed as mowed.
        Assert.Equal(5, end.Split('\n').Count(line => line.EndsWith(" mowed")));
    }
}
