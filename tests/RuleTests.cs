/*
 * Checks single game rules by setting states directly instead of playing for them: rank suffixes,
 * mowing pick-ups and characters by level, the enemy cheat bonus, and how the Classic extra
 * percentage is recalculated from stored results under the original and linear rules. Private Game
 * methods are called by reflection, and PlayerPrefs are cleared and seeded before each Start so
 * each case begins from known numbers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class RuleTests : Play
{
    /// <summary>
    /// Loads a mini level with the given enemy count and a distinct red shade per character (two
    /// more than the enemies), waits past the 3 s countdown and returns one enemy.
    /// </summary>
    private Enemy StartMatchWithEnemies(int enemies)
    {
        Start();
        List<int> counts = new List<int> { enemies, 0, 5 };
        Game.Set("numEnemies", counts).Set("characterColours", Enumerable.Range(0, enemies + 2).Select(i => new Color(i / 32f, 0f, 0f)).ToList());
        Game.LoadMiniLevel();
        Do("wait 0.5", "tap startButton", "wait 3.2");
        return Object.FindObjectsOfType<Enemy>().First();
    }

    [Fact]
    public void PlayerRankHasTheRightSuffix()
    {
        StartMatchWithEnemies(22);
        List<Enemy> enemies = Object.FindObjectsOfType<Enemy>().ToList();
        Assert.Equal(22, enemies.Count);
        // EnemiesInfo must give as many infos as asked, here 100, more than the 22 enemies used.
        Assert.Equal(100, new EnemiesInfo().GetEnemyInfos(100).Count);
        Game.Player.Score = 50;
        string[] expected = { "1st", "2nd", "3rd", "4th", "11th", "12th", "13th", "21st" };
        foreach (string rank in expected)
        {
            // The number ahead is the rank's digits minus one: "21st" gives 20 enemies at 100
            // above the player's 50, the rest at 0.
            int ahead = int.Parse(new string(rank.TakeWhile(char.IsDigit).ToArray())) - 1;
            for (int i = 0; i < enemies.Count; i++)
            {
                enemies[i].Score = i < ahead ? 100 : 0;
            }
            // 11th to 13th must take th while 1st, 2nd, 3rd and 21st take their own endings.
            Assert.Equal(rank, Game.GetPlayerRank());
        }
    }

    [Fact]
    public void PickUpsAreMowedOnlyAtTheirLevelOrAbove()
    {
        StartMatchWithEnemies(5);
        Player player = Game.Player;
        PickUp flower = Object.FindObjectsOfType<PickUp>().First(p => p.level == 1);
        PickUp bush = Object.FindObjectsOfType<PickUp>().First(p => p.level == 2);
        int score = player.Score;
        // At level 1 on a level-2 bush, neither the bush nor the score may change.
        player.transform.position = bush.transform.position;
        Do("wait 0.1");
        Assert.True(bush);
        Assert.Equal(score, player.Score);
        player.transform.position = flower.transform.position;
        Do("wait 1.2");
        Assert.False(flower);
        // A level-1 flower is expected to give 2 points.
        Assert.Equal(score + 2, player.Score);

        // Keeps moving along +x, mowing, until the player reaches level 2.
        Do("drag 300 0");
        while (player.CurrentLevel < 2)
        {
            Do("wait 0.2");
        }
        PickUp other = Object.FindObjectsOfType<PickUp>().First(p => p.level == 2 && p != bush);
        score = player.Score;
        player.transform.position = other.transform.position;
        Do("wait 0.5");
        Assert.False(other);
        // At least 5 rather than exactly, since other pick-ups on the way may add more.
        Assert.True(player.Score >= score + 5);
    }

    [Fact]
    public void OnlySmallerCharactersAreMowedHeadOn()
    {
        Enemy enemy = StartMatchWithEnemies(5);
        Player player = Game.Player;
        // 0.9 ahead is head-on reach; at equal levels neither character may be mowed.
        Vector3 front = player.transform.position + player.transform.forward * 0.9f;
        enemy.transform.position = front;
        Do("wait 0.05");
        Assert.True(enemy.IsAlive() && player.IsAlive());

        enemy.transform.position = front + Vector3.right * 20f;
        Do("wait 0.05");
        player.LevelUp();
        enemy.transform.position = player.transform.position + player.transform.forward * 0.9f;
        string kill = Do("wait 0.05");
        Assert.False(enemy.IsAlive());
        Assert.Contains("kills: Kills: 1", kill);
        Assert.Contains("consecutiveKillsText: First blood!\njustKilledName: " + enemy.CharacterName, kill);

        Enemy big = Object.FindObjectsOfType<Enemy>().First(e => e.IsAlive());
        big.LevelUp();
        big.LevelUp();
        // Facing -x from 0.9 to the player's right puts the player straight ahead of the big
        // enemy, two levels above the player's.
        big.transform.rotation = Quaternion.LookRotation(player.transform.position - (player.transform.position + Vector3.right * 0.9f), Vector3.up);
        big.transform.position = player.transform.position + Vector3.right * 0.9f;
        string mowed = Do("wait 0.05");
        Assert.False(player.IsAlive());
        Assert.Contains("respawnTimer: Respawn in: ", mowed);
        Assert.Contains("mowerName: " + big.CharacterName, mowed);
        Do("wait 3");
        Assert.True(player.IsAlive());
        // After the 3 s respawn, the mower's trail must no longer be emitting.
        Assert.False(big.transform.parent.GetComponentsInChildren<TrailRenderer>().First().emitting);
        Assert.DoesNotContain("Error:", Log.ToString());
    }

    [Fact]
    public void EnemyScoresGainTheCheatsExtraOnlyWhileCheatingBelowItsLastLevel()
    {
        Enemy enemy = StartMatchWithEnemies(5);
        enemy.IsUsingCheat = false;
        int score = enemy.Score;
        // Without the cheat 10 adds 10; with it 10 adds 11, a 10 % extra; at level 5 it adds plain
        // 10 again, giving score + 31.
        enemy.AddScore(10);
        Assert.Equal(score + 10, enemy.Score);
        enemy.IsUsingCheat = true;
        enemy.AddScore(10);
        Assert.Equal(score + 21, enemy.Score);
        while (enemy.CurrentLevel < 5)
        {
            enemy.LevelUp();
        }
        enemy.AddScore(10);
        Assert.Equal(score + 31, enemy.Score);
    }

    /// <summary>
    /// position counts from 0 within leaderboard, so Result(3, 100, 60, 60, 0) is last of four.
    /// </summary>
    private static Game.ResultsClassicMode Result(int position, params int[] scores) =>
        new Game.ResultsClassicMode { playerPosition = position, leaderboard = scores.ToList() };

    // Back home after a Classic match, with these results kept and this extra percentage to start from.
    private float Recalculated(float extra, bool linear, params Game.ResultsClassicMode[] results)
    {
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetFloat("PreviousClassicExtraPercentageScore", extra);
        PlayerPrefs.Save();
        Start();
        Game.ClassicModeCheatUseLinear = linear;
        Game.PreviousClassicResults = results.ToList();
        typeof(Game).GetMethod("OnStateChange", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Game, new object[] { "end", "frontend", "home" });
        return Game.GetCheatExtraPercentage();
    }

    [Fact]
    public void OriginalDifficultyRule()
    {
        // Expected: one clear win lifts 0.1 to 0.3, and from 0.45 stops at 0.5; three close wins
        // give 0.11; a third place then a win leave 0.1; a lone third place halves it to 0.05;
        // last of four gives 0.
        Assert.Equal(0.3f, Recalculated(0.1f, false, Result(0, 100, 50, 10)), 4);
        Assert.Equal(0.11f, Recalculated(0.1f, false, Result(0, 100, 90), Result(0, 100, 90), Result(0, 100, 95)), 4);
        Assert.Equal(0.1f, Recalculated(0.1f, false, Result(2, 100, 60), Result(0, 100, 95)), 4);
        Assert.Equal(0.05f, Recalculated(0.1f, false, Result(2, 100, 60, 60)), 4);
        Assert.Equal(0.5f, Recalculated(0.45f, false, Result(0, 100, 50, 10)), 4);
        Assert.Equal(0f, Recalculated(0.1f, false, Result(3, 100, 60, 60, 0)), 4);
    }

    [Fact]
    public void LinearDifficultyRule()
    {
        // Linear: a win adds 0.05 and a loss takes 0.05 whatever the margin, kept between 0 and
        // 0.5, so 0.48 becomes 0.5 and 0.02 becomes 0.
        Assert.Equal(0.15f, Recalculated(0.1f, true, Result(0, 100, 99)), 4);
        Assert.Equal(0.05f, Recalculated(0.1f, true, Result(1, 100, 99)), 4);
        Assert.Equal(0.5f, Recalculated(0.48f, true, Result(0, 100, 99)), 4);
        Assert.Equal(0f, Recalculated(0.02f, true, Result(1, 100, 99)), 4);
    }

    [Fact]
    public void NoRecalculationWithDebugDifficultyOrWithoutResults()
    {
        // With no stored results the percentage must stay as seeded under either rule.
        Assert.Equal(0.1f, Recalculated(0.1f, false), 4);
        Assert.Equal(0.1f, Recalculated(0.1f, true), 4);
        PlayerPrefs.DeleteAll();
        Start(debug: true);
        Game.PreviousClassicResults = new List<Game.ResultsClassicMode> { Result(3, 100, 60, 60, 0) };
        Do("tap debugDifficultyToggle");
        // The recalculation runs while the debug override is on; once it is off, 0.1 must be
        // untouched despite a stored last place.
        typeof(Game).GetMethod("OnStateChange", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Game, new object[] { "end", "frontend", "home" });
        Do("tap debugDifficultyToggle");
        Assert.Equal(0.1f, Game.GetCheatExtraPercentage(), 4);
    }

    [Fact]
    public void ClassicResultsAreStoredAndTheOldestDropped()
    {
        Start();
        Game.PreviousClassicResults = new List<Game.ResultsClassicMode> { Result(2, 100, 60, 60), Result(0, 80, 70), Result(1, 90, 50) };
        // Adding the current match's result must keep only the newest three, dropping the first.
        // Each is saved as position, a dot, then scores joined by commas, results joined by
        // semicolons; the unplayed match gives position 0 and one score 0.
        typeof(Game).GetMethod("AddNewResults", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Game, null);
        Assert.Equal("0.80,70;1.90,50;0.0", PlayerPrefs.GetString("PreviousClassicResults"));
        Start();
        // A new Start must read the same three back in order.
        Assert.Equal(new[] { 0, 1, 0 }, Game.PreviousClassicResults.Select(r => r.playerPosition));
        Assert.Equal(new[] { 90, 50 }, Game.PreviousClassicResults[1].leaderboard);
    }
}
