// Stand-in for the engine's events (UnityEngine.Events): runtime listeners, and persistent listeners
// (a target object and a method name, as the editor stores them) that Instantiate points at the copy.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public object argument;
        public bool hasArgument;
    }

    public abstract class UnityEventBase
    {
        public List<PersistentCall> persistentCalls = new();

        /// <summary>Host: what the editor's event list holds, a method by name on a target.</summary>
        public void AddPersistentListener(Object target, string methodName) => persistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
        public void AddPersistentListener(Object target, string methodName, object argument) =>
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument, hasArgument = true });

        protected void InvokePersistent(object dynamicArg, bool hasDynamic)
        {
            foreach (var call in persistentCalls.ToArray())
            {
                if (!call.target) continue;
                var arg = call.hasArgument ? call.argument : dynamicArg;
                var go = call.target as GameObject;
                var target = go != null ? null : call.target as Component;
                // A GameObject target runs only SetActive in this stub, and any other method name
                // on it is skipped, while Unity can call other public GameObject methods from a
                // persistent listener.
                if (go != null && call.methodName == "SetActive") { go.SetActive((bool)arg); continue; }
                if (target != null) Engine.Send(target, call.methodName, call.hasArgument || hasDynamic ? new[] { arg } : Array.Empty<object>());
            }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction> listeners = new();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke()
        {
            InvokePersistent(null, false);
            foreach (var l in listeners.ToArray()) l();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction<T0>> listeners = new();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T0 arg)
        {
            InvokePersistent(arg, true);
            foreach (var l in listeners.ToArray()) l(arg);
        }
    }
}
