// Stand-in for the Unity engine's static services: Time, SceneManager with AsyncOperation,
// PlayerPrefs, RenderSettings, Application, Debug and StaticBatchingUtility. Not Unity: plain
// replacements as shared/ENGINE.md describes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1;
    }

    public class AsyncOperation
    {
        internal string scene;
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
    }

    public enum RuntimePlatform { OSXPlayer = 1, IPhonePlayer = 8, Android = 11 }

    public static class Application
    {
        /// <summary>Android unless the host sets another.</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        /// <summary>
        /// Unity opens the URL in a browser; this stub only writes it to the console.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log(url);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class RenderSettings
    {
        public static Color fogColor { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
        public static Color ambientLight { get; set; }
    }

    public static class StaticBatchingUtility
    {
        /// <summary>Nothing to do without a renderer.</summary>
        public static void Combine(GameObject root) { }
    }

    /// <summary>Kept in memory, read at first use from PlayerPrefs.txt in the working directory,
    /// written there only by Save.</summary>
    public static class PlayerPrefs
    {
        const string File = "PlayerPrefs.txt";
        static Dictionary<string, object> values;

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (!System.IO.File.Exists(File)) return values;
                foreach (var line in System.IO.File.ReadAllLines(File))
                {
                    var part = line.Split(' ', 3);
                    if (part.Length < 3) continue;
                    if (part[0] == "int") values[part[1]] = int.Parse(part[2], CultureInfo.InvariantCulture);
                    else values[part[1]] = float.Parse(part[2], CultureInfo.InvariantCulture);
                }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void DeleteAll() => values = new Dictionary<string, object>();

        public static void Save() => System.IO.File.WriteAllLines(File, Values.Select(p => p.Value is int i
            ? $"int {p.Key} {i.ToString(CultureInfo.InvariantCulture)}"
            : $"float {p.Key} {((float)p.Value).ToString("R", CultureInfo.InvariantCulture)}"));
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public GameObject[] GetRootGameObjects() =>
            Engine.objects.Where(g => !g.destroyed && g.transform.parent == null).ToArray();
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static string next;
        static AsyncOperation loading;

        /// <summary>The host names each scene and the builder that makes it.</summary>
        public static void Register(string name, Action build) => builders[name] = build;

        /// <summary>The scene is swapped at the start of the next frame.</summary>
        public static void LoadScene(string name) => next = name;

        /// <summary>Progress climbs to 0.9 over a few frames, then the scene is swapped.</summary>
        public static AsyncOperation LoadSceneAsync(string name) => loading = new AsyncOperation { scene = name };

        public static Scene GetActiveScene() => new Scene();

        internal static void Advance()
        {
            if (loading != null)
            {
                if (loading.progress >= 0.9f)
                {
                    var done = loading;
                    loading = null;
                    Engine.LoadNow(builders[done.scene]);
                    done.isDone = true;
                }
                else loading.progress = Math.Min(0.9f, loading.progress + 0.1f);
            }
            if (next == null) return;
            var scene = next;
            next = null;
            Engine.LoadNow(builders[scene]);
        }
    }
}
