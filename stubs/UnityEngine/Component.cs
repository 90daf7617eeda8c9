// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (Unity cannot run here): the
// component side of the hierarchy, enabling, coroutines and Invoke, driven by the Engine loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject m_gameObject;
        internal bool m_awoken;

        internal void Attach(GameObject go) { m_gameObject = go; }

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject == null ? null : m_gameObject.transform; } }
        public override string name { get { return m_gameObject == null ? base.name : m_gameObject.name; } set { if (m_gameObject != null) { m_gameObject.name = value; } else { base.name = value; } } }
        public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }
        public bool CompareTag(string other) { return m_gameObject.tag == other; }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
        public Component GetComponent(string type) { return m_gameObject.GetComponent(type); }
        public bool TryGetComponent<T>(out T component) { return m_gameObject.TryGetComponent(out component); }
        public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
        public Component[] GetComponents(Type type) { return m_gameObject.GetComponents(type); }
        public void GetComponents<T>(List<T> results) { m_gameObject.GetComponents(results); }
        public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentInChildren<T>(includeInactive); }
        public Component GetComponentInChildren(Type type) { return m_gameObject.GetComponentInChildren(type); }
        public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { m_gameObject.GetComponentsInChildren(includeInactive, results); }
        public void GetComponentsInChildren<T>(List<T> results) { m_gameObject.GetComponentsInChildren(results); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return m_gameObject.GetComponentsInChildren(type, includeInactive); }
        public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }
        public T[] GetComponentsInParent<T>() { return m_gameObject.GetComponentsInParent<T>(); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return m_gameObject.GetComponentsInParent<T>(includeInactive); }
        public void SendMessage(string methodName) { m_gameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { m_gameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessage(methodName, value, options); }
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_gameObject.BroadcastMessage(methodName, value, options); }
    }

    public partial class Behaviour : Component
    {
        internal bool m_enabled = true;
        internal bool m_live;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) { return; }
                bool was = isActiveAndEnabled;
                m_enabled = value;
                Engine.EnabledChanged(this, was);
            }
        }
        public bool isActiveAndEnabled { get { return m_enabled && !m_destroyed && m_gameObject != null && m_gameObject.activeInHierarchy; } }
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();
        internal readonly List<Engine.Invocation> m_invokes = new List<Engine.Invocation>();
        internal bool m_started;

        public bool useGUILayout { get; set; } = true;

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            IEnumerator routine = Engine.CallMethod(this, methodName, value) as IEnumerator;
            return routine == null ? null : Engine.StartCoroutine(this, routine, methodName);
        }
        public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutines(this, c => c.Runs(routine)); }
        public void StopCoroutine(Coroutine routine) { Engine.StopCoroutines(this, c => c == routine); }
        public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, c => c.m_methodName == methodName); }
        public void StopAllCoroutines() { Engine.StopCoroutines(this, c => true); }

        public void Invoke(string methodName, float time) { m_invokes.Add(new Engine.Invocation(methodName, Time.time + time, -1f)); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { m_invokes.Add(new Engine.Invocation(methodName, Time.time + time, repeatRate)); }
        public void CancelInvoke() { m_invokes.Clear(); }
        public void CancelInvoke(string methodName) { m_invokes.RemoveAll(i => i.m_method == methodName); }
        public bool IsInvoking() { return m_invokes.Count > 0; }
        public bool IsInvoking(string methodName) { return m_invokes.Exists(i => i.m_method == methodName); }

        public static void print(object message) { Debug.Log(message); }
    }
}
