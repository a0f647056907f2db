// Stand-in for the engine's player loop: the host (player/) registers scene builders and prefabs,
// loads a scene and calls Frame(); each frame runs the lifecycle messages in the engine's order,
// coroutines, invokes, physics on a fixed step and destroys at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static int building;
        internal static bool buildingAsset, cloning;
        static readonly List<GameObject> objects = new();
        static readonly List<Behaviour> behaviours = new();
        static readonly List<(Object obj, float time)> destroyQueue = new();
        static readonly List<Coroutine> coroutines = new();
        static readonly List<(MonoBehaviour mb, string method, float time, float repeat)> invokes = new();
        static readonly Dictionary<int, (string name, Action build)> scenes = new();
        static readonly Dictionary<string, Func<GameObject>> prefabBuilders = new();
        static readonly Dictionary<string, GameObject> prefabs = new();
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new();
        static int pendingScene = -1;
        internal static Scene activeScene;
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double lastFrame;

        /// <summary>Frames per second the loop is paced at.</summary>
        public static int frameRate = 50;
        public static bool quitting;

        public static void RegisterScene(int buildIndex, string name, Action build) => scenes[buildIndex] = (name, build);
        public static void RegisterPrefab(string path, Func<GameObject> build) => prefabBuilders[path] = build;

        internal static GameObject Prefab(string path)
        {
            if (prefabs.TryGetValue(path, out var p)) return p;
            return prefabBuilders.TryGetValue(path, out var build) ? prefabs[path] = BuildAsset(build) : null;
        }

        /// <summary>Builds an asset, as a prefab file holds one: its objects are in no scene, never
        /// awake, and are only copied by Instantiate.</summary>
        public static GameObject BuildAsset(Func<GameObject> build)
        {
            bool outer = buildingAsset;
            buildingAsset = true;
            try { return build(); }
            finally { buildingAsset = outer; }
        }

        internal static void Register(GameObject go)
        {
            if (cloning) go.pendingAwake = true;
            if (!go.isAsset) objects.Add(go);
        }

        internal static IEnumerable<GameObject> LiveObjects() => objects.Where(g => g.Live).ToList();

        /// <summary>Every live root object, in creation order, for the host's console.</summary>
        public static IEnumerable<GameObject> Roots() => LiveObjects().Where(g => g.transform.parent == null);

        internal static void Adopt(GameObject root)
        {
            var all = root.Descendants(true).ToList();
            if (building > 0) return;
            foreach (var g in all) g.pendingAwake = false;
            WakeAll(all);
        }

        static void WakeAll(List<GameObject> all)
        {
            foreach (var g in all)
                if (g.Live && g.activeInHierarchy)
                    foreach (var c in g.components.ToList()) Wake(c);
        }

        internal static void Wake(Component c)
        {
            if (c is not Behaviour b || c.destroyed) return;
            if (!b.awoken)
            {
                b.awoken = true;
                behaviours.Add(b);
                Send(b, "Awake");
            }
            if (b.enabled && !b.onEnableCalled && b.gameObject.activeInHierarchy && !b.destroyed)
            {
                b.onEnableCalled = true;
                Send(b, "OnEnable");
            }
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            foreach (var g in go.Descendants(true).ToList())
            {
                if (active && g.activeInHierarchy)
                    foreach (var c in g.components.ToList()) Wake(c);
                else if (!active)
                {
                    foreach (var c in g.components.OfType<Behaviour>().ToList()) Disable(c);
                    foreach (var co in coroutines.Where(co => co.owner.gameObject == g)) co.stopped = true;
                }
            }
        }

        static void Disable(Behaviour b)
        {
            if (!b.onEnableCalled) return;
            b.onEnableCalled = false;
            Send(b, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b, bool enabled)
        {
            if (enabled) Wake(b); else Disable(b);
        }

        /// <summary>Calls a message method by name (private and base-class ones too); an exception is
        /// logged and the caller goes on.</summary>
        public static object Send(Component target, string message, params object[] args)
        {
            var m = FindMethod(target.GetType(), message, args.Length);
            if (m == null) return null;
            try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return null;
        }

        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            if (messageCache.TryGetValue((type, name), out var m) && (m == null || m.GetParameters().Length <= argCount)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= argCount);
            return messageCache[(type, name)] = m;
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj is null) return;
            if (t <= 0) obj.destroyPending = true;
            destroyQueue.Add((obj, Time.time + t));
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                if (go.Live && go.activeInHierarchy) foreach (var b in go.components.OfType<Behaviour>().ToList()) Disable(b);
                foreach (var c in go.components.ToList()) DestroyComponent(c);
                go.transform.SetParentRaw(null);
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Transform) Debug.LogError("Can't destroy Transform component");
            else if (obj is Component c)
            {
                if (c is Behaviour b) Disable(b);
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is Behaviour b && b.awoken) { Send(b, "OnDestroy"); behaviours.Remove(b); }
            c.destroyed = true;
            foreach (var co in coroutines.Where(co => co.owner == c)) co.stopped = true;
            invokes.RemoveAll(i => i.mb == c);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines.Where(c => c.owner == owner)) co.stopped = true;
        }

        static bool Waiting(Coroutine co) => co.steppedFrame == Time.frameCount || co.waitingOn switch
        {
            WaitForSeconds => Time.time < co.resumeAt,
            AsyncOperation op => !op.isDone,
            Coroutine other => !other.done && !other.stopped,
            IEnumerator e => e.MoveNext(),
            _ => false,
        };

        static void Step(Coroutine co)
        {
            co.steppedFrame = Time.frameCount;
            while (!co.stopped && co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.stopped = true; break; }
                if (!more) { co.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested && y is not CustomYieldInstruction) { co.stack.Push(nested); continue; }
                co.waitingOn = y;
                if (y is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
                return;
            }
            co.done = true;
        }

        internal static void Invoke(MonoBehaviour mb, string method, float time, float repeat) => invokes.Add((mb, method, Time.time + time, repeat));
        internal static void CancelInvoke(MonoBehaviour mb, string method) => invokes.RemoveAll(i => i.mb == mb && (method == null || i.method == method));
        internal static bool IsInvoking(MonoBehaviour mb, string method) => invokes.Any(i => i.mb == mb && i.method == method);

        internal static void LoadScene(int buildIndex)
        {
            if (!scenes.ContainsKey(buildIndex)) throw new ArgumentException($"Scene with build index {buildIndex} couldn't be loaded");
            pendingScene = buildIndex;
        }

        /// <summary>Loads a scene now: every object not kept by DontDestroyOnLoad goes, the builder
        /// makes the new objects, they awake, then sceneLoaded is raised.</summary>
        public static void LoadSceneNow(int buildIndex)
        {
            pendingScene = -1;
            foreach (var go in objects.Where(g => g.transform.parent == null && !g.keptOnLoad).ToList()) DestroyNow(go);
            activeScene = new Scene(buildIndex, scenes[buildIndex].name);
            var before = objects.Count;
            building++;
            try { scenes[buildIndex].build(); }
            finally { building--; }
            var created = objects.Skip(before).ToList();
            foreach (var g in created) g.pendingAwake = false;
            WakeAll(created);
            SceneManager.RaiseSceneLoaded(activeScene);
        }

        /// <summary>Runs one frame, first waiting so frames keep real time.</summary>
        public static void Frame()
        {
            double frameTime = 1.0 / frameRate;
            double wait = lastFrame + frameTime - clock.Elapsed.TotalSeconds;
            if (wait > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait));
            double now = clock.Elapsed.TotalSeconds;
            // The step is capped at 0.1 s. Unity caps it with Time.maximumDeltaTime, which
            // defaults to about a third of a second.
            float dt = (float)Math.Min(now - lastFrame, 0.1);
            lastFrame = now;

            if (pendingScene >= 0) LoadSceneNow(pendingScene);
            Time.Advance(dt);
            Input.BeginFrame();

            foreach (var b in Active().Where(b => !b.started).ToList())
            {
                if (Doomed(b)) continue; // never starts, so never updates either
                b.started = true;
                if (b.isActiveAndEnabled) Send(b, "Start");
            }
            // A step too small for the float clock to advance (time slowed almost to a stop) is skipped.
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time && Time.fixedTime + Time.fixedDeltaTime > Time.fixedTime)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                foreach (var b in Active().Where(b => b.started)) if (b.isActiveAndEnabled) Send(b, "FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
                Rigidbody2D.Step(Time.fixedDeltaTime);
            }
            foreach (var b in Active().Where(b => b.started)) if (b.isActiveAndEnabled) Send(b, "Update");
            foreach (var inv in invokes.Where(i => i.time <= Time.time).ToList())
            {
                invokes.Remove(inv);
                if (inv.repeat > 0) invokes.Add((inv.mb, inv.method, inv.time + inv.repeat, inv.repeat));
                if (inv.mb) Send(inv.mb, inv.method);
            }
            foreach (var co in coroutines.ToList())
                if (!co.stopped && !co.done && !Waiting(co)) Step(co);
            coroutines.RemoveAll(c => c.stopped || c.done);
            foreach (var b in Active().Where(b => b.started)) if (b.isActiveAndEnabled) Send(b, "LateUpdate");

            foreach (var d in destroyQueue.Where(d => d.time <= Time.time).ToList())
            {
                destroyQueue.Remove(d);
                DestroyNow(d.obj);
            }
        }

        /// <summary>An object destroyed in the frame it was made in never starts.</summary>
        static bool Doomed(Behaviour b)
        {
            if (b.destroyPending) return true;
            for (var t = b.transform; t != null; t = t.parent) if (t.gameObject.destroyPending) return true;
            return false;
        }

        static List<Behaviour> Active() => behaviours.Where(b => b is MonoBehaviour && !b.destroyed && b.isActiveAndEnabled).ToList();
    }
}
