// A plain stand-in for the Unity engine: UnityEngine.Events (UnityAction, UnityEvent with its listeners)
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        protected readonly List<Delegate> listeners = new List<Delegate>();
        /// <summary>The calls wired in the inspector: a target's public method without arguments. They run first, RemoveAllListeners
        /// keeps them, and Instantiate copies them onto the copy's targets.</summary>
        readonly List<(Object target, string method)> persistent = new List<(Object, string)>();
        public void RemoveAllListeners() => listeners.Clear();

        /// <summary>The host's inspector wiring (for the scene and prefab tables).</summary>
        public void AddPersistentListener(Object target, string method) => persistent.Add((target, method));

        protected void InvokePersistent()
        {
            foreach (var (target, method) in persistent.ToArray())
                if (!Object.IsNull(target)) target.GetType().GetMethod(method, Type.EmptyTypes).Invoke(target, null);
        }

        internal UnityEventBase Copy(Func<Object, Object> remap)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType());
            foreach (var (target, method) in persistent) copy.persistent.Add((remap(target), method));
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void Invoke() { InvokePersistent(); foreach (UnityAction call in listeners.ToArray()) call(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0); }
    }
}
