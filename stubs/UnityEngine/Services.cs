// Stand-in for Unity's services (UnityEngine: Time, Input, Debug, Application, PlayerPrefs, RemoteSettings, Resources,
// TextAsset; UnityEngine.SceneManagement: SceneManager, AsyncOperation).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Both give the same engine frame time, with no time scale between them as there is in
        /// Unity.
        /// </summary>
        public static float deltaTime => Engine.FrameTime;
        public static float unscaledDeltaTime => Engine.FrameTime;
        public static float realtimeSinceStartup => (float)Engine.time;
    }

    // The pointer: a press or a lift counts for the one frame after it happens.
    public static class Input
    {
        internal static bool pendingDown;
        internal static bool pendingUp;
        private static bool down;
        private static bool up;
        public static Vector3 mousePosition { get; internal set; }

        /// <summary>
        /// Only button 0 ever reads as pressed here, unlike Unity, which also reports buttons 1 and
        /// 2.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;

        internal static void NextFrame()
        {
            down = pendingDown;
            up = pendingUp;
            pendingDown = pendingUp = false;
        }

        internal static void Reset()
        {
            pendingDown = pendingUp = down = up = false;
            mousePosition = Vector3.zero;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static int targetFrameRate { get; set; }

        // No internet here.
        public static NetworkReachability internetReachability => NetworkReachability.NotReachable;
    }

    // Kept in PlayerPrefs.txt in the working directory, a key a line; read again at the next start.
    public static class PlayerPrefs
    {
        private const string File = "PlayerPrefs.txt";
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        static PlayerPrefs()
        {
            Load();
        }

        internal static void Load()
        {
            values.Clear();
            if (!System.IO.File.Exists(File))
            {
                return;
            }
            foreach (string line in System.IO.File.ReadAllLines(File))
            {
                string[] parts = line.Split('\t', 3);
                values[parts[0]] = parts[1] == "i" ? int.Parse(parts[2], CultureInfo.InvariantCulture)
                    : parts[1] == "f" ? float.Parse(parts[2], CultureInfo.InvariantCulture) : (object)parts[2];
            }
        }

        public static void Save()
        {
            System.IO.File.WriteAllLines(File, values.Select(pair =>
                pair.Key + "\t" + (pair.Value is int ? "i" : pair.Value is float ? "f" : "s") + "\t" + Convert.ToString(pair.Value, CultureInfo.InvariantCulture)));
        }

        public static void DeleteAll()
        {
            values.Clear();
            Save();
        }

        public static bool HasKey(string key) => values.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => values[key] = value;
        public static void SetFloat(string key, float value) => values[key] = value;
        public static void SetString(string key, string value) => values[key] = value;
    }

    // No settings server here: every getter gives its default, and Completed is raised once, on the first frame.
    public static class RemoteSettings
    {
        internal static bool raised;

        public static event Action<bool, bool, int> Completed;

        internal static void Reset()
        {
            raised = false;
            Completed = null;
        }

        internal static void RaiseOnce()
        {
            if (!raised)
            {
                raised = true;
                Completed?.Invoke(false, false, 0);
            }
        }

        public static int GetInt(string key, int defaultValue) => defaultValue;
        public static float GetFloat(string key, float defaultValue) => defaultValue;
        public static bool GetBool(string key, bool defaultValue) => defaultValue;
        public static string GetString(string key, string defaultValue) => defaultValue;
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public static class Resources
    {
        // Reads Resources/NAME.txt beside the program.
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            // Any T but TextAsset gives null, and only .txt files are found, unlike Unity, which
            // loads assets of every kind from its Resources folders.
            return System.IO.File.Exists(file) ? new TextAsset { name = path, text = System.IO.File.ReadAllText(file) } as T : null;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public class AsyncOperation
    {
        internal string scene;
        public bool allowSceneActivation;
        public bool isDone { get; internal set; }
        /// <summary>
        /// Progress sits at 0.9 from the start until isDone, unlike Unity, where it climbs from 0
        /// while the scene loads.
        /// </summary>
        public float progress => isDone ? 1f : 0.9f;
    }

    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string scene)
        {
            Engine.loading = new AsyncOperation { scene = scene };
            return Engine.loading;
        }
    }
}
