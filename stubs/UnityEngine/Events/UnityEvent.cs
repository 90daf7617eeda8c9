// Stand-in for UnityEngine.Events (Unity cannot run here): actions and events with listeners added
// at run time, invoked in order, after the persistent ones (set in the editor: a scene's or prefab's,
// copied by Instantiate with their target and argument pointed at the copies, as Unity copies them).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public enum UnityEventCallState { Off, EditorAndRuntime, RuntimeOnly }

    /// <summary>A listener set in the editor: a method of an object, called with an object argument or none.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public Object argument;
        public bool? boolArgument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        protected readonly List<Delegate> m_listeners = new List<Delegate>();
        List<PersistentCall> m_persistentCalls = new List<PersistentCall>();
        public void RemoveAllListeners() { m_listeners.Clear(); }
        public int GetPersistentEventCount() { return m_persistentCalls.Count; }
        public void SetPersistentListenerState(int index, UnityEventCallState state) { }
        /// <summary>Stand-in only: how many listeners are added.</summary>
        public int ListenerCount { get { return m_listeners.Count; } }
        /// <summary>Stand-in only: a listener as the scene or prefab holds it (what the editor sets).</summary>
        public void AddPersistentListener(Object target, string methodName, Object argument = null)
        {
            m_persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument });
        }
        /// <summary>Stand-in only: a listener as the scene or prefab holds it, with a bool argument.</summary>
        public void AddPersistentListener(Object target, string methodName, bool argument)
        {
            m_persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, boolArgument = argument });
        }
        protected void CallPersistent()
        {
            foreach (PersistentCall c in m_persistentCalls.ToArray())
            {
                if (!c.target) { continue; }
                object[] args = c.argument ? new object[] { c.argument } : c.boolArgument.HasValue ? new object[] { c.boolArgument.Value } : new object[0];
                c.target.GetType().GetMethod(c.methodName).Invoke(c.target, args);
            }
        }
        protected void Call(params object[] args)
        {
            CallPersistent();
            foreach (Delegate d in m_listeners.ToArray()) { d.DynamicInvoke(args); }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { m_listeners.Add(call); }
        public void RemoveListener(UnityAction call) { m_listeners.Remove(call); }
        public void Invoke() { CallPersistent(); foreach (Delegate d in m_listeners.ToArray()) { ((UnityAction)d)(); } }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { m_listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { m_listeners.Remove(call); }
        public void Invoke(T0 arg0) { CallPersistent(); foreach (Delegate d in m_listeners.ToArray()) { ((UnityAction<T0>)d)(arg0); } }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { m_listeners.Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { m_listeners.Remove(call); }
        public void Invoke(T0 arg0, T1 arg1) { CallPersistent(); foreach (Delegate d in m_listeners.ToArray()) { ((UnityAction<T0, T1>)d)(arg0, arg1); } }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { m_listeners.Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { m_listeners.Remove(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { CallPersistent(); foreach (Delegate d in m_listeners.ToArray()) { ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2); } }
    }
}
