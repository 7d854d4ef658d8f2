/*
 * Builders for scene objects that every other file here calls. Obj creates a named GameObject with
 * the given component types, parents it when a parent is given, and sets its local position. Ui,
 * Label, Picture and Tap build on Obj: they prepend RectTransform, then fetch or wire the added
 * component. The asset helpers return empty objects that carry only a name, and Clip fills an
 * Animator.Clip record.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Makes scene objects the way a scene file would hold them: named objects with components, and
    /// blank, named placeholder art.
    /// </summary>
    static class Build
    {
        public static GameObject Obj(string name, GameObject parent, Vector3 position, params Type[] components)
        {
            var g = new GameObject(name, components);
            // SetParent with false keeps local values, so the position set on the next line is
            // measured from the parent; with a null parent the object stays at the root.
            if (parent != null) g.transform.SetParent(parent.transform, false);
            g.transform.localPosition = position;
            return g;
        }

        /// <summary>A UI object: it gets a RectTransform.</summary>
        public static GameObject Ui(string name, GameObject parent, params Type[] components)
        {
            // RectTransform goes first so it is added before the others; Ui(x, p, typeof(Text))
            // builds the list {RectTransform, Text}.
            var all = new Type[components.Length + 1];
            all[0] = typeof(RectTransform);
            components.CopyTo(all, 1);
            return Obj(name, parent, Vector3.zero, all);
        }

        public static Text Label(string name, GameObject parent, string text = "")
        {
            var t = Ui(name, parent, typeof(Text)).GetComponent<Text>();
            t.text = text;
            return t;
        }

        public static Image Picture(string name, GameObject parent, float fill = 1)
        {
            var image = Ui(name, parent, typeof(Image)).GetComponent<Image>();
            image.fillAmount = fill;
            return image;
        }

        /// <summary>A button with its click wired to the given calls, in order.</summary>
        public static GameObject Tap(string name, GameObject parent, params Action[] calls)
        {
            var g = Ui(name, parent, typeof(Button));
            // Each call becomes its own listener, added in array order; with no calls the button
            // has no listener from here.
            foreach (var call in calls) g.GetComponent<Button>().onClick.AddListener(call);
            return g;
        }

        /// <summary>
        /// Returns the same object, so it can wrap a builder inline, as in Inactive(Ui(...)).
        /// </summary>
        public static GameObject Inactive(GameObject g)
        {
            g.SetActive(false);
            return g;
        }

        /// <summary>
        /// No image, samples or geometry are set on these assets.
        /// </summary>
        public static Sprite Sprite(string name) => new Sprite { name = name };
        public static AudioClip Sound(string name) => new AudioClip { name = name };
        public static Mesh Mesh(string name) => new Mesh { name = name };
        public static Material Material(string name) => new Material { name = name };

        /// <summary>
        /// Names map one to one, in order, to new clips.
        /// </summary>
        public static AudioClip[] Sounds(params string[] names) => Array.ConvertAll(names, Sound);

        /// <summary>
        /// Each event pairs a time with a name, for example (0.05f, "OnShot") on a 0.4 clip; events
        /// are appended in argument order.
        /// </summary>
        public static Animator.Clip Clip(string parameter, float length, bool loop, params (float, string)[] events)
        {
            var clip = new Animator.Clip { parameter = parameter, length = length, loop = loop };
            clip.events.AddRange(events);
            return clip;
        }
    }
}
