/*
 * Checks the panel that only a Session started with debug shows: a toggle and slider that override
 * the cheat's extra percentage, a frame-time readout, level labels over characters and pick-ups,
 * and a button that moves between the maps' home scenes.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class DebugBuildTests : Play
{
    [Fact]
    public void DebugPanelOverridesTheExtraPercentageShowsLevelsAndMovesToTheNextMap()
    {
        Assert.DoesNotContain("debugDifficultyToggle", Start());
        string panel = Start(debug: true);
        Assert.Contains("[debugDifficultyToggle]\ndebugDifficultyMethod: ORIGINAL\ndebugCurrentDifficultyValue: Current value: 0.10\n[debugLevelSelectionButton]\nfpsText: ", panel);
        Do("tap debugDifficultyToggle");
        string slid = Do("slide debugDifficultySlider 0.4");
        Assert.Contains("debugDifficultyValue: 0.40", slid);
        Assert.Contains("debugCurrentDifficultyValue: Current value: 0.40", slid);
        Do("wait 2");
        // The readout is expected at 60 frames a second: 1000 / 60 = 16.7 ms.
        Assert.Contains("fpsText: 16.7 ms (60 fps)", Session.Screen());

        Do("tap startButton", "wait 3.5", "drag 300 0", "wait 15");
        LevelUI[] labels = Object.FindObjectsOfType<LevelUI>();
        // One label for each pick-up above level 1 plus one for each of the six characters; the
        // player's label must show its current level.
        Assert.Equal(Object.FindObjectsOfType<PickUp>().Count(p => p.level > 1) + 6, labels.Length);
        Assert.Contains(labels, l => l.transform.parent == Game.Player.transform && l.GetComponentInChildren<TMPro.TextMeshProUGUI>().text == Game.Player.CurrentLevel.ToString());

        Start(debug: true);
        // Each tap moves to the other map: Home1 to Home2, then back to Home1.
        Do("tap debugLevelSelectionButton", "wait 1");
        Assert.Equal("Home2", Engine.SceneName);
        Do("tap debugLevelSelectionButton", "wait 1");
        Assert.Equal("Home1", Engine.SceneName);
    }
}
