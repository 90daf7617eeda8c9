// Stand-in for Unity's coroutine types and yield instructions (Unity cannot run here); the Engine
// loop resumes them in Unity's order.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal IEnumerator m_root;
        internal string m_methodName;
        internal object m_wait;
        internal int m_waitFrame;
        internal float m_resumeAt;
        internal bool m_done;

        internal bool Runs(IEnumerator routine) { return ReferenceEquals(m_root, routine); }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime { get; set; }
        float m_until = -1f;
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_until < 0f) { m_until = Time.realtimeSinceStartup + waitTime; }
                if (Time.realtimeSinceStartup < m_until) { return true; }
                m_until = -1f;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;
        public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting { get { return !m_predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;
        public WaitWhile(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting { get { return m_predicate(); } }
    }

    /// <summary>A load or request that finishes on a later frame; a coroutine may yield it.</summary>
    public partial class AsyncOperation : YieldInstruction
    {
        internal bool m_isDone;
        internal float m_progress;
        public bool isDone { get { return m_isDone; } }
        public float progress { get { return m_isDone ? 1f : m_progress; } }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            if (m_isDone) { return; }
            m_isDone = true;
            m_progress = 1f;
            completed?.Invoke(this);
        }
    }
}
