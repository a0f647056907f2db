// Stand-in for the engine's object model (UnityEngine.Object, GameObject, Component, Behaviour):
// the engine's null rule, the hierarchy, components found by type or interface, activation with
// its lifecycle messages, Instantiate's deep copy and Destroy at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        internal bool destroyed, destroyPending;
        string objectName;

        public virtual string name { get => objectName; set => objectName = value; }
        public int GetInstanceID() => id;
        public override string ToString() => name;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other ? this == other : o == null && IsNull(this);
        public override int GetHashCode() => id;

        public static void Destroy(Object obj, float t = 0) => Engine.Destroy(obj, t);
        public static void DontDestroyOnLoad(Object obj)
        {
            var go = obj as GameObject ?? (obj as Component)?.gameObject;
            // Marks the root of the object's hierarchy even when the object is a child; Unity
            // applies DontDestroyOnLoad only to root GameObjects or components on them and warns
            // otherwise.
            go.transform.root.gameObject.keptOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        /// <summary>
        /// Only components are searched, so FindObjectsOfType&lt;GameObject&gt;() gives an empty
        /// array in this stub, while Unity returns the active GameObjects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().Where(c => c).ToArray();

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var copy = Clone(original, parent, false, go => { go.transform.position = position; go.transform.rotation = rotation; });
            return copy;
        }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            Clone(original, parent, worldPositionStays, null);

        static T Clone<T>(T original, Transform parent, bool worldStays, Action<GameObject> place) where T : Object
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                var so = (Object)Activator.CreateInstance(original.GetType());
                Cloner.CopyFields(original, so, new Dictionary<object, object>());
                so.name = original.name + "(Clone)";
                return (T)so;
            }
            var map = new Dictionary<object, object>();
            Engine.cloning = true;
            GameObject copy;
            try { copy = Cloner.CopyHierarchy(sourceGo, map); }
            finally { Engine.cloning = false; }
            copy.name = sourceGo.name + "(Clone)";
            copy.transform.SetParent(parent, worldStays);
            if (!worldStays && parent == null)
            {
                copy.transform.localPosition = sourceGo.transform.position;
                copy.transform.localRotation = sourceGo.transform.rotation;
            }
            place?.Invoke(copy);
            Engine.Adopt(copy);
            return (T)map[original];
        }
    }

    /// <summary>Copies serialized state the way the engine's Instantiate does: fields of engine
    /// types and the serialized fields of scripts; references into the copied hierarchy follow
    /// the copy.</summary>
    static class Cloner
    {
        internal static GameObject CopyHierarchy(GameObject source, Dictionary<object, object> map)
        {
            var all = new List<GameObject>();
            GameObject Shell(GameObject s, Transform parent)
            {
                var g = new GameObject(s.name, s.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
                g.tag = s.tag; g.layer = s.layer; g.activeSelfValue = s.activeSelf;
                map[s] = g; map[s.transform] = g.transform;
                all.Add(s);
                if (parent != null) g.transform.SetParentRaw(parent);
                foreach (var c in s.components.Where(c => c is not Transform))
                    map[c] = g.AddComponentRaw(c.GetType());
                foreach (Transform child in s.transform.children.ToList()) Shell(child.gameObject, g.transform);
                return g;
            }
            var root = Shell(source, null);
            foreach (var s in all)
                foreach (var c in s.components)
                    CopyFields(c, map[c], map);
            return root;
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new();

        static FieldInfo[] Fields(Type t)
        {
            if (fieldCache.TryGetValue(t, out var f)) return f;
            var list = new List<FieldInfo>();
            for (var x = t; x != null && x != typeof(Object); x = x.BaseType)
            {
                bool engine = x.Assembly == typeof(Object).Assembly;
                foreach (var fi in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (fi.IsDefined(typeof(NonSerializedAttribute)) || typeof(Delegate).IsAssignableFrom(fi.FieldType)) continue;
                    // Public readonly fields and auto-property backing fields are copied in this
                    // stub; Unity serializes no readonly field, and a backing field only when it
                    // is marked with [field: SerializeField].
                    if (engine || fi.IsPublic || fi.IsDefined(typeof(SerializeField)) || fi.Name.EndsWith("k__BackingField")) list.Add(fi);
                }
            }
            return fieldCache[t] = list.ToArray();
        }

        internal static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (var f in Fields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string or Type: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) list.Add(CopyValue(e, map));
                    return list;
            }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum) return v;
            if (t.IsDefined(typeof(SerializableAttribute)) && t.Namespace != "System" || t.Assembly == typeof(Object).Assembly)
            {
                if (t.IsValueType && t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).All(f => f.FieldType.IsPrimitive)) return v;
                var copy = t.IsValueType ? Activator.CreateInstance(t) : RuntimeHelpersNew(t);
                CopyFields(v, copy, map);
                return copy;
            }
            // A field of a type Unity does not serialize, such as a Dictionary, is set to null in
            // the copy here; in Unity such a field is not copied, so the copy keeps the value its
            // own construction gave it.
            return null;
        }

        static object RuntimeHelpersNew(Type t) =>
            t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal bool activeSelfValue = true, keptOnLoad, isAsset, pendingAwake;
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            isAsset = Engine.buildingAsset;
            pendingAwake = Engine.building > 0 || isAsset;
            var t = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            t.gameObject = this;
            components.Add(t);
            Engine.Register(this);
            foreach (var type in types.Where(x => x != typeof(RectTransform))) AddComponent(type);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool Live => !destroyed && !pendingAwake;

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            if (was != activeInHierarchy && Live) Engine.ActivationChanged(this, value);
        }

        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = AddComponentRaw(type);
            if (Live && activeInHierarchy) Engine.Wake(c);
            return c;
        }

        internal Component AddComponentRaw(Type type)
        {
            // Asking for RectTransform on an object with a plain Transform gives back that
            // Transform here, while Unity replaces it with a RectTransform.
            if (type == typeof(RectTransform) || type == typeof(Transform)) return transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type t) => components.FirstOrDefault(c => !c.destroyed && t.IsInstanceOfType(c));
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        internal IEnumerable<GameObject> Descendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in transform.children.ToList())
                foreach (var g in child.gameObject.Descendants(includeInactive)) yield return g;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Descendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent<T>() is T c && c != null) return c;
            return default;
        }

        /// <summary>
        /// Matches the name exactly in this stub, while Unity also accepts a path with slashes,
        /// such as a parent's name, a slash and a child's name.
        /// </summary>
        public static GameObject Find(string name) => Engine.LiveObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        public GameObject gameObject { get => go; internal set => go = value; }
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string t) => go.tag == t;
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type t) => go.GetComponent(t);
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;
        [NonSerialized] internal bool awoken, started, onEnableCalled;

        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (awoken && go.activeInHierarchy && !destroyed) Engine.EnabledChanged(this, value);
            }
        }

        public bool isActiveAndEnabled => enabledValue && go.activeInHierarchy && awoken;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.stopped = true; }
        public void StopAllCoroutines() => Engine.StopCoroutines(this);
        public void Invoke(string methodName, float time) => Engine.Invoke(this, methodName, time, -1);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.Invoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => Engine.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => Engine.CancelInvoke(this, methodName);
        public bool IsInvoking(string methodName) => Engine.IsInvoking(this, methodName);
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new();
        internal MonoBehaviour owner;
        internal object waitingOn;
        internal float resumeAt;
        internal int steppedFrame;
        internal bool stopped, done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Always reports done in this stub, while Unity's AsyncOperation reports true only once
        /// the operation has completed.
        /// </summary>
        public virtual bool isDone => true;
    }
}
