/*
 * Checks the home screen of a fresh start and its settings: the default rank, level and mode, the
 * game-modes list and picking one, colour arrows, the player name and the haptic toggle. Name and
 * haptic choices are expected to survive a new Start; the colour is expected to carry into the
 * match.
 */
using UnityEngine;
using Xunit;

public class MainScreenTests : Play
{
    [Fact]
    public void StartShowsTheMainScreenOnTheHomeMap()
    {
        string screen = Start();
        Assert.StartsWith("state frontend, mode CLASSIC", screen);
        Assert.Contains("rank: Bronze\nlevel: 1\nselectedModeText: Classic\nselectedModeScore: Best: 0\n", screen);
        Assert.Contains("playerName: Player\n", screen);
        Assert.Contains("[startButton] StartClassic", screen);
        Assert.Equal("Home1", Engine.SceneName);
        // A fresh start is expected to save the default map order, the first map then the second.
        Assert.Equal("0,1", PlayerPrefs.GetString("LevelOrder"));
    }

    [Fact]
    public void GameModesAreListedAndOneIsPicked()
    {
        Start();
        string list = Do("tap gameModesButton");
        Assert.Contains("title: Classic", list);
        Assert.Contains("title: Solo", list);
        Assert.Contains("title: Battle\ndescription: Last one standing\n[modeButton]", list);
        Assert.DoesNotContain("title:", Do("tap gameModesScreenCloseButton"));
        Assert.Equal(EGameMode.CLASSIC, Game.GameModeSelected);

        // SOLO0 holds the Solo best as a fraction, so 0.25 shows as 25.00 %.
        PlayerPrefs.SetFloat("SOLO0", 0.25f);
        PlayerPrefs.Save();
        Start();
        Do("tap gameModesButton");
        string picked = Do("tap modeButton 2");
        Assert.StartsWith("state frontend, mode SOLO", picked);
        Assert.Contains("selectedModeText: Solo\nselectedModeScore: Best: 25.00 %\n", picked);
        Assert.Contains("[startButton] StartSolo", picked);
        Assert.DoesNotContain("title:", picked);
    }

    [Fact]
    public void ColourStepsWrapAndStayForTheMatch()
    {
        Start();
        // Left from the first colour wraps to the last, #795548; right from there wraps back to
        // #FFFFFF.
        Assert.Contains("Player #795548", Do("tap leftArrow"));
        Assert.Contains("Player #FFFFFF", Do("tap rightArrow"));
        Do("tap leftArrow");
        Assert.Contains("Player #795548", Do("tap startButton", "wait 1"));
    }

    [Fact]
    public void NameIsKeptAndShownInTheMatchAndAnEmptyOneStartsAsPlayer()
    {
        Start();
        Do("type playerName Alex");
        Assert.Contains("playerName: Alex", Start());
        Assert.Contains("pts Alex", Do("tap startButton", "wait 4"));
        Start();
        // type with no text empties the name; the next Start must show Player again.
        Do("type playerName");
        Assert.Contains("playerName: Player", Start());
    }

    [Fact]
    public void HapticFeedbackFlipsIsKeptAndGivesAnImpactOnBigPickUps()
    {
        Start();
        // The label shows the state after the tap, and a new Start must show it unchanged.
        Assert.Contains("[hapticFeedbackToggle] HapticOff", Do("tap hapticFeedbackToggle"));
        Assert.Contains("[hapticFeedbackToggle] HapticOff", Start());
        Do("tap hapticFeedbackToggle");
        // With haptics back on, the lanes must cross a pick-up big enough to give a Light impact.
        PlayLanes();
        Assert.Contains("UINotificationFeedback.Impact Light", Log.ToString());
    }
}
