// Stand-in for the engine's physics (UnityEngine.Physics and the 2D set): box colliders as
// axis-aligned boxes, rays and sphere overlaps with layer masks, rigidbodies with gravity that rest
// on colliders, and the trigger and collision enter/stay/exit messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public struct Bounds
    {
        public Vector3 min, max;
        public Vector3 center => (min + max) / 2;
        public bool Intersects(Bounds o) => min.x <= o.max.x && max.x >= o.min.x && min.y <= o.max.y && max.y >= o.min.y && min.z <= o.max.z && max.z >= o.min.z;
        public bool Contains(Vector3 p) => p.x > min.x && p.x < max.x && p.y > min.y && p.y < max.y && p.z > min.z && p.z < max.z;
        public Vector3 ClosestPoint(Vector3 p) => Vector3.Max(min, Vector3.Min(max, p));
    }

    public class Collider : Component
    {
        public bool enabled = true, isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        /// <summary>
        /// The base class gives all-zero bounds and only BoxCollider overrides them here, so any
        /// other collider type is a zero-sized box at the origin to every query and step, whereas
        /// Unity's Collider.bounds is the world-space box around the actual shape.
        /// </summary>
        public virtual Bounds bounds => default;
        internal bool Usable => enabled && gameObject.activeInHierarchy && gameObject.Live;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                var b = new Bounds { min = Vector3.one * float.MaxValue, max = Vector3.one * float.MinValue };
                for (int i = 0; i < 8; i++)
                {
                    var corner = center + Vector3.Scale(size / 2, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    var w = transform.TransformPoint(corner);
                    b.min = Vector3.Min(b.min, w); b.max = Vector3.Max(b.max, w);
                }
                return b;
            }
        }
    }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1;
        public bool useGravity = true, isKinematic;
        internal Vector3? moveTarget;

        public Vector3 position { get => transform.position; set => transform.position = value; }

        public void MovePosition(Vector3 position) => moveTarget = position;

        /// <summary>
        /// The velocity changes within this call, so reading it straight after AddForce already
        /// shows the change; Unity applies added forces to the body during the next physics step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            velocity += mode switch
            {
                ForceMode.Force => force / mass * Time.fixedDeltaTime,
                ForceMode.Acceleration => force * Time.fixedDeltaTime,
                ForceMode.Impulse => force / mass,
                _ => force,
            };
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider.transform;
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Vector3 relativeVelocity { get; internal set; }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        public const int DefaultRaycastLayers = ~(1 << 2);
        static HashSet<(Component, Component)> touching = new(), triggers = new();

        static List<Collider> Colliders() => Engine.LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Collider>()).Where(c => c.enabled).ToList();
        static bool InMask(Collider c, int mask) => (mask & (1 << c.gameObject.layer)) != 0;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = RaycastAll(origin, direction, maxDistance, layerMask);
            hit = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var dir = direction.normalized;
            var result = new List<RaycastHit>();
            foreach (var c in Colliders().Where(c => InMask(c, layerMask)))
            {
                // The ray meets the world axis-aligned box that encloses the collider, so a
                // rotated BoxCollider is hit on that larger box and every normal lies along a
                // world axis, unlike Unity, which tests the rotated box itself.
                var b = c.bounds;
                if (b.Contains(origin)) continue;
                float tmin = 0, tmax = maxDistance; int axis = -1;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    if (Math.Abs(dir[i]) < 1e-8f) { miss = origin[i] < b.min[i] || origin[i] > b.max[i]; continue; }
                    float t1 = (b.min[i] - origin[i]) / dir[i], t2 = (b.max[i] - origin[i]) / dir[i];
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > tmin) { tmin = t1; axis = i; }
                    tmax = Math.Min(tmax, t2);
                    miss = tmin > tmax;
                }
                if (miss || axis < 0) continue;
                var normal = Vector3.zero; normal[axis] = -Math.Sign(dir[axis]);
                result.Add(new RaycastHit { collider = c, distance = tmin, point = origin + dir * tmin, normal = normal });
            }
            return result.ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = ~0) =>
            Colliders().Where(c => InMask(c, layerMask) && (c.bounds.ClosestPoint(position) - position).magnitude <= radius).ToArray();

        /// <summary>One fixed step: bodies fall and move, stopping at solid colliders axis by axis;
        /// then contact and trigger messages are sent.</summary>
        internal static void Step(float dt)
        {
            var colliders = Colliders();
            var nowTouching = new HashSet<(Component, Component)>();
            foreach (var rb in Engine.LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Rigidbody>()).ToList())
            {
                var own = rb.GetComponentsInChildren<Collider>().Where(c => c.enabled && !c.isTrigger).ToList();
                var solids = colliders.Where(c => !c.isTrigger && !own.Contains(c) && c.attachedRigidbody != rb).ToList();
                // MovePosition moves a body that still falls and keeps its velocity, as the engine's does.
                Vector3 delta = Vector3.zero;
                if (rb.moveTarget is Vector3 target) { delta = target - rb.transform.position; rb.moveTarget = null; }
                else if (rb.isKinematic) continue;
                if (!rb.isKinematic)
                {
                    if (rb.useGravity) rb.velocity += gravity * dt;
                    delta += rb.velocity * dt;
                }
                for (int axis = 0; axis < 3; axis++)
                {
                    var step = Vector3.zero; step[axis] = delta[axis];
                    rb.transform.position += step;
                    foreach (var mine in own)
                        foreach (var other in solids.Where(o => mine.bounds.Intersects(o.bounds)))
                        {
                            Bounds a = mine.bounds, b = other.bounds;
                            var back = Vector3.zero;
                            back[axis] = step[axis] > 0 ? b.min[axis] - a.max[axis] - 1e-4f : step[axis] < 0 ? b.max[axis] - a.min[axis] + 1e-4f : 0;
                            // Overlaps are settled only by pushing the body back along the axis
                            // just moved and zeroing that velocity component, with no friction,
                            // bounce or rotation, unlike Unity's solver.
                            if (Math.Abs(back[axis]) <= Math.Abs(step[axis]) + 1e-3f) rb.transform.position += back;
                            if (step[axis] != 0 && !rb.isKinematic) { var v = rb.velocity; v[axis] = 0; rb.velocity = v; }
                            nowTouching.Add((mine, other));
                        }
                }
                // Resting contact: a body on the ground touches it while its bottom lies on the top.
                foreach (var mine in own)
                    foreach (var other in solids)
                    {
                        Bounds a = mine.bounds, b = other.bounds;
                        a.min.y -= 0.01f;
                        if (a.Intersects(b)) nowTouching.Add((mine, other));
                    }
            }
            Notify(touching, nowTouching, "Collision");
            touching = nowTouching;

            var nowTriggers = new HashSet<(Component, Component)>();
            foreach (var t in colliders.Where(c => c.isTrigger))
                foreach (var o in colliders.Where(o => o != t && (o.attachedRigidbody || t.attachedRigidbody) && o.attachedRigidbody != t.attachedRigidbody))
                    if (t.bounds.Intersects(o.bounds)) nowTriggers.Add((t, o));
            Notify(triggers, nowTriggers, "Trigger");
            triggers = nowTriggers;
        }

        static void Notify(HashSet<(Component, Component)> before, HashSet<(Component, Component)> now, string kind)
        {
            void Send(Component a, Component b, string phase)
            {
                if (!a || !b) return;
                object arg = kind == "Trigger" ? b : new Collision { collider = (Collider)b };
                object argBack = kind == "Trigger" ? a : new Collision { collider = (Collider)a };
                Deliver(a, $"On{kind}{phase}", arg);
                Deliver(b, $"On{kind}{phase}", argBack);
            }
            foreach (var p in now) Send(p.Item1, p.Item2, before.Contains(p) ? "Stay" : "Enter");
            foreach (var p in before.Where(p => !now.Contains(p))) Send(p.Item1, p.Item2, "Exit");
        }

        /// <summary>Messages go to the scripts on the collider's object and, when it differs, on its
        /// rigidbody's object.</summary>
        internal static void Deliver(Component collider, string message, object arg)
        {
            var targets = new List<GameObject> { collider.gameObject };
            var body = collider is Collider c ? c.attachedRigidbody?.gameObject : (collider as Collider2D)?.attachedRigidbody?.gameObject;
            if (body != null && body != collider.gameObject) targets.Add(body);
            foreach (var g in targets)
                foreach (var mb in g.GetComponents<MonoBehaviour>().Where(m => m.isActiveAndEnabled))
                    Engine.Send(mb, message, arg);
        }
    }

    public class Collider2D : Component
    {
        public bool enabled = true, isTrigger;
        public Vector2 offset, size = Vector2.one;
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        internal Bounds Box
        {
            get
            {
                var s = transform.lossyScale; var p = transform.position + new Vector3(offset.x * s.x, offset.y * s.y, 0);
                var half = new Vector3(Math.Abs(size.x * s.x) / 2, Math.Abs(size.y * s.y) / 2, 1);
                return new Bounds { min = p - half, max = p + half };
            }
        }
    }

    public class BoxCollider2D : Collider2D { }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
    }

    public enum ForceMode2D { Force, Impulse }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float gravityScale = 1, mass = 1;
        public bool isKinematic;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) =>
            velocity += mode == ForceMode2D.Impulse ? force / mass : force / mass * Time.fixedDeltaTime;
        static HashSet<(Collider2D, Collider2D)> touching = new();

        /// <summary>The 2D step: dynamic bodies fall and move, stopping at other colliders.</summary>
        internal static void Step(float dt)
        {
            var colliders = Engine.LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Collider2D>()).Where(c => c.enabled).ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            foreach (var rb in Engine.LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Rigidbody2D>()).Where(r => !r.isKinematic).ToList())
            {
                rb.velocity += (Vector2)(Physics.gravity * rb.gravityScale * dt);
                rb.transform.position += (Vector3)(rb.velocity * dt);
                foreach (var mine in rb.GetComponentsInChildren<Collider2D>())
                    foreach (var other in colliders.Where(o => o.attachedRigidbody != rb && mine.Box.Intersects(o.Box)))
                    {
                        now.Add((mine, other));
                        if (mine.isTrigger || other.isTrigger) continue;
                        var v = rb.velocity;
                        // On any overlap with a non-trigger collider the whole step is undone and
                        // the velocity zeroed, so the body stops short of the contact rather than
                        // being resolved onto the surface as in Unity.
                        rb.transform.position -= (Vector3)(v * dt);
                        rb.velocity = Vector2.zero;
                    }
            }
            // Only OnCollisionEnter2D is sent here, with no Stay or Exit messages and no trigger
            // messages for 2D colliders, while Unity also sends OnCollisionStay2D,
            // OnCollisionExit2D and the OnTriggerEnter2D, Stay and Exit set.
            foreach (var p in now.Where(p => !touching.Contains(p) && !p.Item1.isTrigger && !p.Item2.isTrigger))
            {
                Physics.Deliver(p.Item1, "OnCollisionEnter2D", new Collision2D { collider = p.Item2 });
                Physics.Deliver(p.Item2, "OnCollisionEnter2D", new Collision2D { collider = p.Item1 });
            }
            touching = now;
        }
    }
}
