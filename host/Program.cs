using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Plays Unity's part: loads "Loader", then reads commands from standard input, one a line, and
    /// turns them into frames, taps, joystick drags and slider moves.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            int seed = Environment.TickCount;
            foreach (var arg in args)
            {
                if (arg == "ios") Application.platform = RuntimePlatform.IPhonePlayer;
                else if (arg.StartsWith("seed=")) seed = int.Parse(arg.Substring(5));
            }
            UnityEngine.Random.InitState(seed);
            Scenes.Register();
            SceneManager.LoadScene("Loader");
            string line;
            while ((line = Console.ReadLine()) != null) Console.Write(Commands.Run(line));
            // Unity saves on quit.
            PlayerPrefs.Save();
        }
    }

    public static class Commands
    {
        public const float FrameTime = 1f / 30;

        /// <summary>Runs one command and returns what it prints.</summary>
        public static string Run(string line)
        {
            var word = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (word.Length == 0) return "";
            float Number(int i) => float.Parse(word[i], CultureInfo.InvariantCulture);
            switch (word[0])
            {
                case "wait" when word.Length == 2:
                    Wait(Number(1));
                    return "";
                case "tap" when word.Length == 2:
                    return Tap(word[1]) ? "" : $"cannot tap {word[1]}\n";
                case "joy" when word.Length == 3:
                    Joy(Number(1), Number(2));
                    return "";
                case "slide" when word.Length == 3:
                    return Slide(word[1], Number(2)) ? "" : $"cannot slide {word[1]}\n";
                case "look":
                    return Look();
                default:
                    return $"unknown command: {line}\n";
            }
        }

        /// <summary>Runs frames of 1/30 s until the given real seconds have passed.</summary>
        public static void Wait(float seconds)
        {
            for (float done = 0; done < seconds - 1e-4f; done += FrameTime) Engine.Frame(FrameTime);
        }

        /// <summary>Every object of the scene, in hierarchy order.</summary>
        public static IEnumerable<GameObject> All()
        {
            var stack = new Stack<Transform>(SceneManager.GetActiveScene().GetRootGameObjects().Reverse().Select(g => g.transform));
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                yield return t.gameObject;
                for (int i = t.childCount - 1; i >= 0; i--) stack.Push(t.GetChild(i));
            }
        }

        static IEnumerable<T> Active<T>() where T : Component =>
            All().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<T>()).Where(c => c != null);

        /// <summary>A finger can click it: active, interactable, with a size (no scale of 0 on it or
        /// above it), and no CanvasGroup on it or above it blocks raycasts or interaction.</summary>
        static bool Clickable(Button b)
        {
            if (!b.gameObject.activeInHierarchy || !b.interactable) return false;
            for (var t = b.transform; t != null; t = t.parent)
            {
                if (t.localScale.x == 0 || t.localScale.y == 0) return false;
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && (!group.interactable || !group.blocksRaycasts)) return false;
            }
            return true;
        }

        public static bool Tap(string name)
        {
            var button = Active<Button>().FirstOrDefault(b => b.name == name && Clickable(b));
            button?.onClick.Invoke();
            return button != null;
        }

        public static void Joy(float x, float y)
        {
            var player = GameObject.FindGameObjectWithTag("Player");
            player?.GetComponent<FP_Input>().mobileInputs.moveJoystick.Hold(new Vector2(x, y));
        }

        public static bool Slide(string name, float value)
        {
            var slider = Active<Slider>().FirstOrDefault(s => s.name == name);
            if (slider != null) slider.value = value;
            return slider != null;
        }

        static string F(float v, int decimals) => v.ToString("F" + decimals, CultureInfo.InvariantCulture);
        static string G(float v) => v.ToString(CultureInfo.InvariantCulture);

        /// <summary>The screen, one item a line, in the form shared/HOST.md gives.</summary>
        public static string Look()
        {
            var o = new StringBuilder();
            var control = GameObject.FindGameObjectWithTag("GameController");
            var gc = control ? control.GetComponent<GameController>() : null;
            var canvas = gc ? gc.canvas.GetComponent<Animator>() : null;
            var screen = canvas ? GameScene.ScreenBools.Where(canvas.GetBool) : Enumerable.Empty<string>();
            o.Append($"time {G(Time.timeScale)} screen {string.Join(" ", screen)}\n");
            foreach (var t in Active<Text>()) o.Append($"text {t.name}: {t.text}\n");
            foreach (var b in Active<Button>().Where(Clickable)) o.Append($"button {b.name}\n");
            foreach (var i in Active<Image>().Where(i => i.fillAmount < 1)) o.Append($"bar {i.name}: {F(i.fillAmount, 2)}\n");
            if (!gc) return o.ToString();

            var pc = gc.player.GetComponent<PlayerController>();
            var p = gc.player.transform.position;
            o.Append($"player {F(p.x, 1)} {F(p.z, 1)} ammo {pc.currAmo}/{pc.weapon?.maxAmo} {pc.weapon?.name} {(pc.die ? "dead" : "alive")}\n");
            foreach (var z in gc.zombies.Where(z => z && z.activeInHierarchy))
            {
                var zc = z.GetComponent<ZombieController>();
                o.Append($"zombie {z.name} {zc.type} hp {zc.currHp} {F(z.transform.position.x, 1)} {F(z.transform.position.z, 1)}\n");
            }
            foreach (var m in Active<InteractableObject>())
                o.Append($"mission {m.name} {F(m.missionProgress, 2)} {F(m.transform.position.x, 1)} {F(m.transform.position.z, 1)}\n");
            var level = gc.levelController;
            var music = gc.musicSource;
            o.Append($"world fog {G(RenderSettings.fogStartDistance)} light {G(level.directionalLight.intensity)} " +
                $"rain {(level.rainFx.activeSelf ? "on" : "off")} snow {(level.snowFx.activeSelf ? "on" : "off")} " +
                $"music {(music.lastPlayed ? music.lastPlayed.name : "none")} volume {G(music.volume)}\n");
            return o.ToString();
        }
    }
}
