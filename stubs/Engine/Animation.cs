// Stand-in for the Unity engine's Animator (parameters, with clips that the host declares in place of
// an animator controller, sending animation events) and UnityEngine.AI's NavMeshAgent (straight
// walking in x-z). Not Unity: plain replacements as shared/ENGINE.md describes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        /// <summary>One clip of the controller, declared by the host.</summary>
        public class Clip
        {
            /// <summary>The clip plays while this parameter is true.</summary>
            public string parameter;
            /// <summary>When set, only while this int parameter holds intValue.</summary>
            public string intParameter;
            public int intValue;
            public float length = 1;
            /// <summary>When set, the clip's speed follows this float parameter.</summary>
            public string speedParameter;
            public bool loop;
            /// <summary>Animation events: at these seconds, SendMessage(function).</summary>
            public List<(float time, string function)> events = new List<(float, string)>();
            /// <summary>Switched on when the parameter turns true and off when it turns false.</summary>
            public List<GameObject> objects = new List<GameObject>();
            /// <summary>Blocked from raycasts while the parameter is true, as under an overlay the clip shows.</summary>
            public List<CanvasGroup> covers = new List<CanvasGroup>();
        }

        class State
        {
            public bool playing, armed = true;
            public float time;
        }

        public List<Clip> clips = new List<Clip>();
        /// <summary>Parameters that go back to false when a clip they start begins.</summary>
        public List<string> triggers = new List<string>();
        Dictionary<string, float> values = new Dictionary<string, float>();
        [NonSerialized] List<State> states = new List<State>();

        internal override void CopyFrom(Component original, Cloner cloner)
        {
            base.CopyFrom(original, cloner);
            values = new Dictionary<string, float>(((Animator)original).values);
        }

        public bool GetBool(string name) => GetFloat(name) != 0;
        public float GetFloat(string name) => values.TryGetValue(name, out var v) ? v : 0;
        public int GetInteger(string name) => (int)GetFloat(name);
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetInteger(string name, int value) => values[name] = value;
        public void SetTrigger(string name) => SetBool(name, true);

        public void SetBool(string name, bool value)
        {
            bool was = GetBool(name);
            values[name] = value ? 1 : 0;
            for (int i = 0; i < clips.Count; i++)
            {
                if (clips[i].parameter != name) continue;
                if (!value) StateOf(i).armed = true;
                if (was == value) continue;
                foreach (var g in clips[i].objects) g.SetActive(value);
                foreach (var g in clips[i].covers) g.blocksRaycasts = !value;
            }
        }

        State StateOf(int i)
        {
            while (states.Count < clips.Count) states.Add(new State());
            return states[i];
        }

        bool Holds(Clip c) => GetBool(c.parameter) && (c.intParameter == null || GetInteger(c.intParameter) == c.intValue);

        /// <summary>A clip starts when its condition holds (a clip that does not loop, only once per
        /// turn of its parameter to true) and plays to its end; a clip that loops plays while the
        /// condition holds and stops, with no further events, as soon as it does not.</summary>
        internal void Advance(float dt)
        {
            for (int i = 0; i < clips.Count; i++)
            {
                var c = clips[i];
                var s = StateOf(i);
                if (!s.playing)
                {
                    if (!Holds(c) || !(c.loop || s.armed)) continue;
                    s.playing = true;
                    s.armed = false;
                    s.time = 0;
                    if (triggers.Contains(c.parameter))
                    {
                        values[c.parameter] = 0;
                        s.armed = true;
                    }
                    if (c.length <= 0)
                    {
                        s.playing = false;
                        continue;
                    }
                }
                else if (c.loop && !Holds(c))
                {
                    s.playing = false;
                    continue;
                }
                float from = s.time, to = s.time + dt * (c.speedParameter == null ? 1 : GetFloat(c.speedParameter));
                while (true)
                {
                    foreach (var (time, function) in c.events.ToArray())
                    {
                        if (time <= from || time > to) continue;
                        Engine.SendMessage(gameObject, function);
                        if (destroyed || !gameObject.activeInHierarchy) return;
                    }
                    if (to < c.length)
                    {
                        s.time = to;
                        break;
                    }
                    s.time = 0;
                    s.playing = c.loop && Holds(c);
                    if (!s.playing) break;
                    from = 0;
                    to -= c.length;
                }
            }
        }
    }
}

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float stoppingDistance;
        public bool isStopped;
        bool hasPath;
        Vector3 target;

        /// <summary>Until a destination is set the agent stands where it is.</summary>
        public Vector3 destination
        {
            get => hasPath ? target : transform.position;
            set { target = value; hasPath = true; }
        }

        /// <summary>Walks straight in x-z toward the destination, facing its way, and halts within
        /// stoppingDistance.</summary>
        internal void Advance(float dt)
        {
            if (!hasPath || isStopped || dt <= 0) return;
            Vector3 p = transform.position;
            Vector3 d = new Vector3(destination.x - p.x, 0, destination.z - p.z);
            float distance = d.magnitude;
            if (distance <= stoppingDistance || distance < 1e-4f) return;
            transform.position = p + d / distance * Math.Min(speed * dt, distance);
            transform.rotation = Quaternion.LookRotation(d);
        }
    }
}
