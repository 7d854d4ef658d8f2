// Stand-in for the Unity engine's physics: colliders as world axis-aligned boxes, Rigidbody and
// Rigidbody2D moved by velocity and gravity, overlap and line queries, trigger and collision
// messages, and CharacterController.Move. Not Unity: no solver, no rotation of shapes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force, Impulse }
    public enum ForceMode2D { Force, Impulse }
    public enum RigidbodyInterpolation { None, Interpolate }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        internal virtual (Vector3 center, Vector3 half) Shape() => (Vector3.zero, Vector3.one * 0.5f);

        internal bool Live => !destroyed && enabled && gameObject.activeInHierarchy;

        internal (Vector3 min, Vector3 max) Bounds()
        {
            var (center, half) = Shape();
            Vector3 s = transform.lossyScale;
            Vector3 c = transform.TransformPoint(center);
            Vector3 h = new Vector3(Math.Abs(half.x * s.x), Math.Abs(half.y * s.y), Math.Abs(half.z * s.z));
            return (c - h, c + h);
        }

        internal Rigidbody Body
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                    if (t.GetComponent<Rigidbody>() is Rigidbody b) return b;
                return null;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override (Vector3, Vector3) Shape() => (center, size / 2);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override (Vector3, Vector3) Shape() => (center, Vector3.one * radius);
    }

    public class CharacterController : Collider
    {
        public Vector3 center = new Vector3(0, 1, 0);
        public float radius = 0.5f;
        public float height = 2;
        internal override (Vector3, Vector3) Shape() => (center, new Vector3(radius, height / 2, radius));

        /// <summary>
        /// Adds the motion to the position with no collision, sliding or step handling and returns
        /// nothing, unlike Unity's Move, which stops at colliders and returns CollisionFlags.
        /// </summary>
        public void Move(Vector3 motion) => transform.position += motion;
    }

    public class Rigidbody : Component
    {
        internal float mass = 1;
        public bool useGravity = true;
        public bool isKinematic;
        internal Vector3 velocity;
        internal Vector3 angularVelocity;
        public RigidbodyInterpolation interpolation;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (!isKinematic) velocity += (mode == ForceMode.Impulse ? force : force * Engine.FixedStep) / mass;
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            // Torque is divided by mass here, while Unity divides it by the body's inertia tensor.
            if (!isKinematic) angularVelocity += (mode == ForceMode.Impulse ? torque : torque * Engine.FixedStep) / mass;
        }
    }

    public class Rigidbody2D : Component
    {
        internal float mass = 1;
        internal float gravityScale = 1;
        internal Vector2 velocity;
        internal float angularVelocity;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) =>
            velocity += (mode == ForceMode2D.Impulse ? force : force * Engine.FixedStep) / mass;

        /// <summary>
        /// Torque is divided by mass here, while Unity's Rigidbody2D divides it by the body's
        /// rotational inertia.
        /// </summary>
        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force) =>
            angularVelocity += (mode == ForceMode2D.Impulse ? torque : torque * Engine.FixedStep) / mass;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
    }

    public static class Physics
    {
        static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);
        static Dictionary<(int, int), (Collider a, Collider b)> touching = new Dictionary<(int, int), (Collider, Collider)>();

        internal static void Clear() => touching.Clear();

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            var found = new List<Collider>();
            foreach (var c in Engine.colliders)
            {
                if (!c.Live) continue;
                var (min, max) = c.Bounds();
                Vector3 near = new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
                if ((near - position).magnitude <= radius) found.Add(c);
            }
            return found.ToArray();
        }

        /// <summary>The nearest collider on a layer in the mask that the segment crosses, leaving out
        /// colliders whose bounds hold start.</summary>
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
        {
            hitInfo = default;
            float best = float.MaxValue;
            foreach (var c in Engine.colliders)
            {
                if (!c.Live || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                var (min, max) = c.Bounds();
                if (Inside(start, min, max)) continue;
                if (Cross(start, end, min, max, out float t) && t < best)
                {
                    best = t;
                    hitInfo.collider = c;
                }
            }
            return hitInfo.collider != null;
        }

        static bool Inside(Vector3 p, Vector3 min, Vector3 max) =>
            p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;

        static bool Cross(Vector3 a, Vector3 b, Vector3 min, Vector3 max, out float enter)
        {
            float t0 = 0, t1 = 1;
            for (int axis = 0; axis < 3; axis++)
            {
                float from = axis == 0 ? a.x : axis == 1 ? a.y : a.z;
                float d = (axis == 0 ? b.x : axis == 1 ? b.y : b.z) - from;
                float lo = axis == 0 ? min.x : axis == 1 ? min.y : min.z;
                float hi = axis == 0 ? max.x : axis == 1 ? max.y : max.z;
                if (Math.Abs(d) < 1e-9f)
                {
                    if (from < lo || from > hi) { enter = 0; return false; }
                    continue;
                }
                float u = (lo - from) / d, v = (hi - from) / d;
                if (u > v) (u, v) = (v, u);
                t0 = Math.Max(t0, u);
                t1 = Math.Min(t1, v);
                if (t0 > t1) { enter = 0; return false; }
            }
            enter = t0;
            return true;
        }

        /// <summary>One fixed step: bodies move, then pairs that begin or stop touching are told.</summary>
        internal static void Step(float dt)
        {
            foreach (var b in Engine.bodies.ToArray())
            {
                if (b.destroyed || b.isKinematic || !b.gameObject.activeInHierarchy) continue;
                if (b.useGravity) b.velocity += gravity * dt;
                b.transform.position += b.velocity * dt;
                if (b.angularVelocity != Vector3.zero)
                    b.transform.rotation = Quaternion.Euler(b.angularVelocity * (Mathf.Rad2Deg * dt)) * b.transform.rotation;
            }
            foreach (var b in Engine.bodies2D.ToArray())
            {
                if (b.destroyed || !b.gameObject.activeInHierarchy) continue;
                b.velocity += new Vector2(0, gravity.y * b.gravityScale * dt);
                b.transform.position += new Vector3(b.velocity.x, b.velocity.y, 0) * dt;
                b.transform.rotation = Quaternion.Euler(0, 0, b.angularVelocity * Mathf.Rad2Deg * dt) * b.transform.rotation;
            }

            var live = new List<(Collider c, Vector3 min, Vector3 max, Transform root)>();
            foreach (var c in Engine.colliders)
                if (c.Live)
                {
                    var (min, max) = c.Bounds();
                    live.Add((c, min, max, c.transform.root));
                }
            var now = new Dictionary<(int, int), (Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    var p = live[i];
                    var q = live[j];
                    // Colliders under a common root never count as touching here, while Unity
                    // skips only colliders of the same Rigidbody.
                    if (p.root == q.root || p.min.x > q.max.x || q.min.x > p.max.x || p.min.y > q.max.y || q.min.y > p.max.y || p.min.z > q.max.z || q.min.z > p.max.z) continue;
                    now[(p.c.id, q.c.id)] = (p.c, q.c);
                }
            var before = touching;
            touching = now;
            foreach (var pair in now)
                if (!before.ContainsKey(pair.Key)) Begin(pair.Value.Item1, pair.Value.Item2);
            // Only OnTriggerExit is sent when a pair parts, with no OnCollisionExit and no Stay
            // messages on any step, which Unity also sends.
            foreach (var pair in before)
            {
                var (a, b) = pair.Value;
                if (!now.ContainsKey(pair.Key) && a.Live && b.Live && (a.isTrigger || b.isTrigger))
                {
                    Engine.SendMessage(a.gameObject, "OnTriggerExit", b);
                    Engine.SendMessage(b.gameObject, "OnTriggerExit", a);
                }
            }
        }

        static void Begin(Collider a, Collider b)
        {
            if (!a.Live || !b.Live) return;
            // Trigger messages go out here even when neither collider has a Rigidbody, while Unity
            // needs a Rigidbody on at least one side.
            if (a.isTrigger || b.isTrigger)
            {
                Engine.SendMessage(a.gameObject, "OnTriggerEnter", b);
                Engine.SendMessage(b.gameObject, "OnTriggerEnter", a);
            }
            else if (a.Body is Rigidbody ra && !ra.isKinematic || b.Body is Rigidbody rb && !rb.isKinematic)
            {
                Engine.SendMessage(a.gameObject, "OnCollisionEnter", new Collision { collider = b });
                Engine.SendMessage(b.gameObject, "OnCollisionEnter", new Collision { collider = a });
            }
        }
    }
}
