using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CompleteProject;
using Host;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Each test starts the host's own scenes as a new launch of a new install (saved state set
    /// first, as the game keeps it) and drives them as the host does. A test fails if the game logs
    /// an exception.
    /// </summary>
    public abstract class Play : IDisposable
    {
        readonly TextWriter console = Console.Out;
        protected readonly StringWriter log = new StringWriter();

        protected Play()
        {
            Console.SetOut(log);
            PlayerPrefs.DeleteAll();
            UnityEngine.Random.InitState(1);
            Time.timeScale = 1;
            Application.platform = RuntimePlatform.Android;
            Store.approvePurchases = false;
            Store.ClearReceipts();
            NewLaunch();
            Scenes.Register();
        }

        /// <summary>A new launch of the app: the store connection kept in Purchaser's statics is gone.</summary>
        protected static void NewLaunch() =>
            typeof(Purchaser).GetField("m_StoreController", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        public void Dispose()
        {
            Console.SetOut(console);
            Assert.DoesNotContain("Exception", log.ToString());
        }

        protected static GameController Gc => GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>();
        protected static PlayerController Player => Gc.player.GetComponent<PlayerController>();
        protected static LevelGenerator Level => Gc.levelController;

        /// <summary>Loads a scene and runs its first frame.</summary>
        protected static void Load(string scene = "Game")
        {
            SceneManager.LoadScene(scene);
            Engine.Frame(Commands.FrameTime);
        }

        /// <summary>Day from the saved state, started: Start tapped, the fog lifted, the tutorial closed.</summary>
        protected static void Begin()
        {
            Load();
            Run("wait 0.5", "tap Start", "wait 4", "tap Tutorial", "wait 1.1");
        }

        /// <summary>Runs host commands; returns what they print.</summary>
        protected static string Run(params string[] commands) => string.Concat(commands.Select(Commands.Run));

        protected static string Look() => Commands.Look();

        /// <summary>Runs frames until the condition holds, for at most the given seconds.</summary>
        protected static void Until(Func<bool> condition, float seconds)
        {
            bool reached = condition();
            for (float t = 0; t < seconds && !reached; t += Commands.FrameTime)
            {
                Engine.Frame(Commands.FrameTime);
                reached = condition();
            }
            Assert.True(reached, "not reached in " + seconds + " s");
        }

        protected static ZombieController[] Zombies => Gc.zombies.Select(z => z.GetComponent<ZombieController>()).ToArray();

        /// <summary>Every object of the scene with this name (by default only active ones).</summary>
        protected static GameObject[] Named(string name, bool active = true) =>
            Commands.All().Where(g => g.name == name && (g.activeInHierarchy || !active)).ToArray();

        /// <summary>A clone of one of the scene's templates, made as the game makes its clones.</summary>
        protected static GameObject Spawn(string template, Vector3 at)
        {
            var t = Named("Templates", false)[0].transform;
            for (int i = 0; i < t.childCount; i++)
                if (t.GetChild(i).name == template) return UnityEngine.Object.Instantiate(t.GetChild(i).gameObject, at, Quaternion.identity);
            throw new ArgumentException(template);
        }

        /// <summary>Holds the joystick toward a point until the player stands on it.</summary>
        protected static void WalkTo(Vector3 target)
        {
            Until(() =>
            {
                var d = target - Gc.player.transform.position;
                d.y = 0;
                if (d.magnitude < 0.2f) Commands.Joy(0, 0);
                else Commands.Joy(d.x / d.magnitude, d.z / d.magnitude);
                return d.magnitude < 0.2f;
            }, 10);
        }

        /// <summary>A saved weapon: its id and (upgrade index, value) pairs.</summary>
        protected static void SaveWeapon(int id, params (Upgrade.Type type, float value)[] upgrades)
        {
            PlayerPrefs.SetInt("w_id", id);
            PlayerPrefs.SetInt("w_u_c", upgrades.Length);
            for (int i = 0; i < upgrades.Length; i++)
            {
                PlayerPrefs.SetInt("w_u_" + i, (int)upgrades[i].type);
                PlayerPrefs.SetFloat("w_u_" + i + "_v", upgrades[i].value);
            }
        }

        /// <summary>A saved layout for the day: plain pieces, the spawn at wall 0, and the mission
        /// piece (if any) at centre 0.</summary>
        protected static void SaveLayout(int level, LevelGenerator.Type type)
        {
            PlayerPrefs.SetInt("Level", level);
            PlayerPrefs.SetInt("gt_l_" + level, (int)type);
            PlayerPrefs.SetInt("mis_count", 1);
        }
    }
}
