using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A new start of the game with no PlayerPrefs, driven as a user drives it; standard error is kept as the log.
public abstract class Play : IDisposable
{
    /// <summary>
    /// Standard error is process-wide, like PlayerPrefs. It is kept here so Dispose can restore it,
    /// which is also why tests run one at a time.
    /// </summary>
    private readonly TextWriter error = Console.Error;
    protected readonly StringWriter Log = new StringWriter();
    protected Session Session;

    protected Play()
    {
        // Game errors written to standard error land in Log, where tests can search them.
        Console.SetError(Log);
        PlayerPrefs.DeleteAll();
    }

    protected Game Game => Session.Game;

    protected string Start(bool debug = false)
    {
        // Each Start builds a fresh session on top of whatever PlayerPrefs already hold.
        Session = new Session(debug);
        return Session.Screen();
    }

    /// <summary>
    /// The screens returned by each command, joined in order.
    /// </summary>
    protected string Do(params string[] commands) => string.Concat(commands.Select(c => Session.Do(c)));

    // Starts a match and steers in lanes across the map, keeping to fresh grass, until the match has ended.
    protected string PlayLanes()
    {
        string shown = Do("tap startButton", "wait 3");
        for (int lane = 0; lane < 3; lane++)
        {
            // Each lane runs 10 s one way, steps 0.5 s down, then runs 10 s back, so new rows of
            // uncut grass are reached.
            shown += Do("drag 300 0", "wait 10", "drag 0 300", "wait 0.5", "drag -300 0", "wait 10", "drag 0 300", "wait 0.5");
        }
        return shown;
    }

    // Steers toward the nearest smaller character, as a player hunting would, a drag every 0.2 s, until the match ends.
    protected string Hunt(System.Action eachStep = null)
    {
        string shown = "";
        // 400 steps of 0.2 s is 80 s of game time. A match that never ends still stops the loop.
        for (int i = 0; i < 400 && Game.CurrentState == "game"; i++)
        {
            CharacterController me = Game.Player;
            CharacterController prey = Game.AliveCharacters.Where(c => c != me && c.CurrentLevel < me.CurrentLevel)
                .OrderBy(c => Vector3.Distance(c.transform.position, me.transform.position)).FirstOrDefault();
            // With no smaller character left, the player heads for the map origin.
            Vector3 d = (prey != null ? prey.transform.position : Vector3.zero) - me.transform.position;
            // The offset is scaled by 10 and rounded to whole pixels for the drag.
            shown += Do($"drag {d.x * 10:0} {d.z * 10:0}", "wait 0.2");
            eachStep?.Invoke();
        }
        return shown;
    }

    // A Battle match: lanes to grow, then the hunt.
    protected string PlayBattleHunt(System.Action eachStep = null)
    {
        string shown = Do("tap gameModesButton", "tap modeButton 3", "tap startButton", "wait 3");
        // The lanes let the player grow before hunting, since only smaller characters can be
        // mowed.
        shown += Do("drag -300 0", "wait 10", "drag 0 300", "wait 0.5", "drag 300 0", "wait 6");
        return shown + Hunt(eachStep);
    }

    public void Dispose()
    {
        Console.SetError(error);
    }
}
