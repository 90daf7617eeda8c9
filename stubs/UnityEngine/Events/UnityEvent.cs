// Stand-in for UnityEngine.Events (Unity cannot run here): actions and events with listeners added
// at run time, invoked in order.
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

    [Serializable]
    public abstract class UnityEventBase
    {
        protected readonly List<Delegate> m_listeners = new List<Delegate>();
        public void RemoveAllListeners() { m_listeners.Clear(); }
        public int GetPersistentEventCount() { return 0; }
        public void SetPersistentListenerState(int index, UnityEventCallState state) { }
        /// <summary>Stand-in only: how many listeners are added.</summary>
        public int ListenerCount { get { return m_listeners.Count; } }
        protected void Call(params object[] args)
        {
            foreach (Delegate d in m_listeners.ToArray()) { d.DynamicInvoke(args); }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { m_listeners.Add(call); }
        public void RemoveListener(UnityAction call) { m_listeners.Remove(call); }
        public void Invoke() { foreach (Delegate d in m_listeners.ToArray()) { ((UnityAction)d)(); } }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { m_listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { m_listeners.Remove(call); }
        public void Invoke(T0 arg0) { foreach (Delegate d in m_listeners.ToArray()) { ((UnityAction<T0>)d)(arg0); } }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { m_listeners.Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { m_listeners.Remove(call); }
        public void Invoke(T0 arg0, T1 arg1) { foreach (Delegate d in m_listeners.ToArray()) { ((UnityAction<T0, T1>)d)(arg0, arg1); } }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { m_listeners.Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { m_listeners.Remove(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (Delegate d in m_listeners.ToArray()) { ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2); } }
    }
}
