/*
 * Runs the game without a display. The constructor resets Engine, registers every scene, loads
 * Boot and steps frames until the home map's main screen is up. Do turns one typed command into a
 * call on a visible UI control or into touch input, steps one frame and returns Screen's text.
 * Wait steps many frames and prints the screen whenever the set of visible panels changes.
 * Controls, Panels and Screen all walk the GameUI hierarchy through Shown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Unity's part: a new world with the boot scene loaded, the frames run, the user's touches delivered and the screen shown as text.
public class Session
{
    /// <summary>
    /// Drags start from this screen point.
    /// </summary>
    private static readonly Vector3 Centre = new Vector3(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f, 0f);

    public Session(bool debug = false)
    {
        Engine.Reset();
        Scenes.Register(debug);
        Engine.Load("Boot");
        // Steps at most 600 frames, stopping early once a home map is loaded, the state is
        // "frontend" and a player exists. After 600 frames it goes on anyway, and one more step
        // follows either way.
        for (int i = 0; i < 600 && !(Scenes.MiniLevels.Contains(Engine.SceneName) && Game.CurrentState == "frontend" && Game.Player != null); i++)
        {
            Engine.Step();
        }
        Engine.Step();
    }

    public const string Help = "Commands: tap NAME [N], type NAME TEXT, slide NAME VALUE, drag DX DY, release, wait SECONDS\n";

    public Game Game => Singleton.Get<Game>();

    // One command, as typed; returns what it shows.
    public string Do(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return "";
        }
        string name = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "tap":
                // The optional N is 1-based among the buttons and toggles with that name, in
                // hierarchy order, so "tap startButton 2" picks the second one. A non-number N
                // throws FormatException, which Program catches and answers with Help.
                Behaviour control = Controls<Behaviour>(name).Where(c => c is Button || c is Toggle)
                    .ElementAtOrDefault(words.Length > 2 ? int.Parse(words[2]) - 1 : 0);
                if (control == null)
                {
                    return NotOnScreen(name);
                }
                if (control is Button button)
                {
                    button.onClick.Invoke();
                }
                else
                {
                    ((Toggle)control).isOn = !((Toggle)control).isOn;
                }
                break;
            case "type":
                InputField field = Controls<InputField>(name).FirstOrDefault();
                if (field == null)
                {
                    return NotOnScreen(name);
                }
                // The words after the name are joined with single spaces, so runs of spaces in the
                // command collapse into one.
                field.text = string.Join(" ", words.Skip(2));
                field.onEndEdit.Invoke(field.text);
                break;
            case "slide":
                Slider slider = Controls<Slider>(name).FirstOrDefault();
                if (slider == null)
                {
                    return NotOnScreen(name);
                }
                // Invariant culture makes "0.5" parse the same under any locale.
                slider.value = float.Parse(words[2], CultureInfo.InvariantCulture);
                break;
            case "drag":
                Vector3 move = new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture), 0f);
                // The press is stepped before the move so it registers on its own frame first. The
                // finger then stays down at centre plus (dx, dy) until "release".
                Engine.Press(Centre);
                Engine.Step();
                Engine.Move(Centre + move);
                break;
            case "release":
                Engine.Lift();
                break;
            case "wait":
                return Wait(float.Parse(name, CultureInfo.InvariantCulture));
            default:
                return Help;
        }
        // One frame runs after every command, so the control's listeners act before the screen is
        // read.
        Engine.Step();
        return Screen();
    }

    // Waits, showing the screen again each time a panel appears or goes, as a player would see it.
    private string Wait(float seconds)
    {
        StringBuilder shown = new StringBuilder();
        string panels = Panels();
        // A wait of 0, or one shorter than half a frame, rounds to zero frames and returns an
        // empty string.
        int frames = (int)Math.Round(seconds / Engine.FrameTime);
        for (int i = 1; i <= frames; i++)
        {
            Engine.Step();
            string now = Panels();
            if (now != panels || i == frames)
            {
                shown.Append(string.Format(CultureInfo.InvariantCulture, "-- after {0:0.0} s\n", i * Engine.FrameTime)).Append(Screen());
            }
            panels = now;
        }
        return shown.ToString();
    }

    private string NotOnScreen(string name) => name + " is not on screen\n";

    // The active objects of the UI, in hierarchy order; with panelsOnly, none inside a copy of a prefab.
    private static List<Transform> Shown(Transform t, bool panelsOnly = false, List<Transform> shown = null)
    {
        shown = shown ?? new List<Transform>();
        // An inactive object drops its whole subtree. Because the recursion never enters inactive
        // parents, activeSelf here matches being active in the hierarchy. With panelsOnly,
        // "(Clone)" subtrees are left out, so created entries do not count as a panel change.
        if (t.gameObject.activeSelf && !(panelsOnly && t.gameObject.name.EndsWith("(Clone)")))
        {
            shown.Add(t);
            foreach (Transform child in t)
            {
                Shown(child, panelsOnly, shown);
            }
        }
        return shown;
    }

    private IEnumerable<T> Controls<T>(string name) =>
        Shown(Singleton.Get<GameUI>().transform).Where(t => t.gameObject.name == name).SelectMany(t => t.GetComponents<T>());

    private string Panels() => string.Join(",", Shown(Singleton.Get<GameUI>().transform, true).Select(t => t.gameObject.name));

    // The state and mode, the characters in the world, then the UI's texts, fields, buttons and toggles in hierarchy order.
    public string Screen()
    {
        StringBuilder screen = new StringBuilder();
        screen.Append($"state {Game.CurrentState}, mode {Game.GameModeSelected}\n");
        foreach (CharacterController c in UnityEngine.Object.FindObjectsOfType<CharacterController>())
        {
            Color colour = c.MainColor;
            // Each character's main colour is shown as hex bytes, and its position as x and z
            // only.
            screen.Append(string.Format(CultureInfo.InvariantCulture, "  {0} #{1:X2}{2:X2}{3:X2} level {4} score {5} at {6:0.0}, {7:0.0}{8}\n",
                c.CharacterName ?? "Player", (int)Math.Round(colour.r * 255), (int)Math.Round(colour.g * 255), (int)Math.Round(colour.b * 255),
                c.CurrentLevel, c.Score, c.transform.position.x, c.transform.position.z, c.IsAlive() ? "" : " mowed"));
        }
        foreach (Transform t in Shown(Singleton.Get<GameUI>().transform))
        {
            foreach (Component c in t.GetComponents<Component>())
            {
                // A component with non-empty text prints that text. Otherwise, a button or toggle
                // prints as [name] plus its Image's sprite name.
                string text = c is TextMeshProUGUI tmp ? tmp.text : (c as InputField)?.text;
                if (!string.IsNullOrEmpty(text))
                {
                    screen.Append($"{t.gameObject.name}: {text.Replace("\n", " ")}\n");
                }
                else if (c is Button || c is Toggle)
                {
                    Sprite sprite = t.GetComponent<Image>()?.sprite;
                    screen.Append($"[{t.gameObject.name}]{(sprite != null ? " " + sprite.name : "")}\n");
                }
            }
        }
        return screen.ToString();
    }
}
