// Stand-in for Unity's UI components (UnityEngine.UI): Text, Image, Slider, Button, Outline and
// GridLayoutGroup. Not Unity: they keep what the game sets; the host reads them and clicks buttons.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Text : Behaviour { public string text = ""; }

    public class Image : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
        public float fillAmount = 1;
    }

    public class Slider : Behaviour
    {
        public float maxValue = 1;
        float current;
        /// <summary>Held between 0 and maxValue.</summary>
        public float value { get => current; set => current = Mathf.Clamp(value, 0, maxValue); }
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>The calls wired to the button, run in order on a click; an exception is logged
        /// as Unity logs it and the next call still runs.</summary>
        public class ButtonClickedEvent
        {
            readonly List<Action> calls = new List<Action>();
            public void AddListener(Action call) => calls.Add(call);

            public void Invoke()
            {
                foreach (var call in calls.ToArray())
                {
                    try { call(); }
                    catch (Exception e) { Debug.Log(e); }
                }
            }
        }
    }

    public class Outline : Behaviour { }
    public class GridLayoutGroup : Behaviour { }
}
