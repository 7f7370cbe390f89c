/*
 * Xunit play tests drive a running scene through the inherited Start and Do helpers, then inspect
 * live Unity objects found with FindObjectsOfType. Each test calls Start and taps startButton
 * before reading scene state, so every assertion depends on the waits in its Do script. Together
 * they cover enemy wandering and the cheat flag, off-screen enemy pointers, see-through occluders,
 * floating score texts and the terrain's grass alphamaps.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class WorldTests : Play
{
    [Fact]
    public void EnemiesWanderInsideTheMapAndTheCheatGoesToThoseThatReachItsLevel()
    {
        Start();
        Do("tap startButton", "wait 3.1");
        List<Enemy> enemies = Object.FindObjectsOfType<Enemy>().ToList();
        // Spawn positions are captured once per enemy instance, so the later distance check
        // compares each enemy with where it started.
        Dictionary<Enemy, Vector3> spawns = enemies.ToDictionary(e => e, e => e.transform.position);
        Do("wait 30");
        Assert.All(enemies, e => Assert.True(Vector3.Distance(spawns[e], e.transform.position) > 5f));
        // The int cast truncates toward zero, so a coordinate of 62.9 passes while 63.0 fails, on
        // both x and z.
        Assert.All(enemies, e => Assert.True(Mathf.Max((int)System.Math.Abs(e.transform.position.x), (int)System.Math.Abs(e.transform.position.z)) < 63));
        Assert.Equal(2, enemies.Count(e => e.IsUsingCheat));
        Assert.All(enemies.Where(e => e.IsUsingCheat), e => Assert.True(e.CurrentLevel >= 2));

        // The session restarts here; the callback passed to PlayBattleHunt runs during the hunt,
        // and whenever a cheating enemy is dead while others live, some live enemy must hold the
        // cheat.
        Start();
        int passedOn = 0;
        PlayBattleHunt(() =>
        {
            List<Enemy> alive = Object.FindObjectsOfType<Enemy>().Where(e => e.IsAlive()).ToList();
            if (alive.Count > 0 && Object.FindObjectsOfType<Enemy>().Any(e => !e.IsAlive() && e.IsUsingCheat))
            {
                Assert.Contains(alive, e => e.IsUsingCheat);
                passedOn++;
            }
        });
        // Without this, a hunt in which the check never triggered would pass.
        Assert.True(passedOn > 0);
    }

    [Fact]
    public void PointersShowTheEnemiesOffScreen()
    {
        Start();
        Do("tap startButton", "wait 4");
        string screen = Session.Screen();
        List<Enemy> enemies = Object.FindObjectsOfType<Enemy>().ToList();
        // The two margins leave a band between 0.05 and 0.2 outside the frame where an enemy lands
        // in neither list, so edge cases are not asserted either way.
        List<Enemy> off = enemies.Where(e => Outside(Camera.main.WorldToViewportPoint(e.transform.position), 0.2f)).ToList();
        List<Enemy> on = enemies.Where(e => !Outside(Camera.main.WorldToViewportPoint(e.transform.position), -0.05f)).ToList();
        Assert.NotEmpty(off);
        Assert.All(off, e => Assert.Contains("name: " + e.CharacterName + "\n", screen));
        Assert.All(on, e => Assert.DoesNotContain("name: " + e.CharacterName + "\n", screen));
        // Only pointers with a text label are checked; the label must match exactly one enemy
        // name, whose MainColor the arrow Image must share.
        foreach (EnemyPointer pointer in Object.FindObjectsOfType<EnemyPointer>().Where(p => p.GetComponentInChildren<TMPro.TextMeshProUGUI>() != null))
        {
            string name = pointer.GetComponentInChildren<TMPro.TextMeshProUGUI>().text;
            Color arrow = pointer.GetComponentInChildren<UnityEngine.UI.Image>().color;
            Assert.Equal(enemies.Single(e => e.CharacterName == name).MainColor, arrow);
        }
    }

    /// <summary>
    /// Viewport coordinates run from 0 to 1 across the screen; x = 1.1 counts as outside with
    /// margin 0.05 but not with 0.2.
    /// </summary>
    private static bool Outside(Vector3 viewport, float margin) =>
        viewport.x < -margin || viewport.x > 1f + margin || viewport.y < -margin || viewport.y > 1f + margin;

    [Fact]
    public void WhatComesBetweenCameraAndPlayerTurnsSeeThroughAndFadesBack()
    {
        Start();
        Do("tap startButton", "wait 3.5");
        Renderer canopy = Object.FindObjectsOfType<Renderer>().Single(r => r.name == "Canopy");
        // One AutoTransparency exists while the canopy blocks the view; after the drag none remain
        // and alpha is back at 1.
        Assert.Single(Object.FindObjectsOfType<AutoTransparency>());
        Assert.True(canopy.material.color.a < 0.5f);
        Do("drag 0 300", "wait 3");
        Assert.Empty(Object.FindObjectsOfType<AutoTransparency>());
        Assert.Equal(1f, canopy.material.color.a);
    }

    [Fact]
    public void FloatyScoresRiseAndFadeAndGrassOnesStopAtTheirLevel()
    {
        Start();
        Assert.Contains("FloatyScoreSmall(Clone): +1", Do("tap startButton", "wait 3.5", "drag 300 0", "wait 1"));
        FloatyText floaty = Object.FindObjectsOfType<FloatyText>().Last();
        Vector3 from = floaty.transform.position;
        float alpha = floaty.GetComponent<TMPro.TextMeshProUGUI>().color.a;
        Do("wait 0.3");
        Assert.True(floaty.transform.position.y > from.y);
        Assert.True(floaty.GetComponent<TMPro.TextMeshProUGUI>().color.a < alpha);
        // Polls in half-second steps until the player reaches level 2.
        while (Game.Player.CurrentLevel < 2)
        {
            Do("wait 0.5");
        }
        Do("wait 1.5");
        Assert.DoesNotContain("FloatyScoreSmall", Session.Screen());
    }

    [Fact]
    public void TerrainGardenIsResetAndCutWhereAsked()
    {
        Start();
        Do("tap startButton", "wait 1");
        Garden garden = Object.FindObjectsOfType<Garden>().Single();
        TerrainData data = garden.GetComponent<Terrain>().terrainData;
        float[,,] whole = data.GetAlphamaps(0, 0, 64, 64);
        // All 4096 samples must be fully layer 0 with nothing on layer 1.
        Assert.Equal(64 * 64, Enumerable.Range(0, 64 * 64).Count(i => whole[i / 64, i % 64, 0] == 1f && whole[i / 64, i % 64, 1] == 0f));

        // A cut at the world origin fills the 8 by 8 block starting at sample 28 on layer 1, while
        // sample 36 stays uncut.
        garden.SetGrassCut(new Vector3(0f, 0f, 0f), Vector3.right, Vector3.one);
        float[,,] cut = data.GetAlphamaps(28, 28, 8, 8);
        Assert.True(cut[0, 0, 1] == 1f && cut[7, 7, 1] == 1f && cut[7, 7, 0] == 0f);
        Assert.Equal(0f, data.GetAlphamaps(36, 36, 1, 1)[0, 0, 1]);
        garden.SetGrassCut(new Vector3(500f, 0f, 500f), Vector3.right, Vector3.one);
        garden.SetGrassCut(new Vector3(-500f, 0f, 0f), Vector3.right, Vector3.one);
        // Terrain origin plus a thirty-second of its size lies near the corner, so this cut
        // reaches sample 0,0.
        garden.SetGrassCut(garden.GetComponent<Terrain>().GetPosition() + data.size / 32f, Vector3.right, Vector3.one);
        Assert.Equal(1f, data.GetAlphamaps(0, 0, 1, 1)[0, 0, 1]);
        // The lambda re-reads the whole 64 by 64 block for each index.
        Assert.Equal(128, Enumerable.Range(0, 64 * 64).Count(i => data.GetAlphamaps(0, 0, 64, 64)[i / 64, i % 64, 1] == 1f));

        // After the wait and continueButton, sample 28,28 is back to full layer 0.
        Do("wait 63", "tap continueButton", "wait 1");
        Assert.Equal(1f, data.GetAlphamaps(28, 28, 1, 1)[0, 0, 0]);
    }
}
