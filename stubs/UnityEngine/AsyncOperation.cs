// Stand-in for UnityEngine.AsyncOperation: an engine operation that completes in a later frame. The frame loop polls
// the work given to it (or it is completed by Complete()) and raises `completed` on the main thread.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal static readonly List<AsyncOperation> s_Pending = new List<AsyncOperation>();
        Action<AsyncOperation> m_Completed;
        internal Func<bool> m_Poll;
        internal Action m_OnDone;
        bool m_Done;

        public bool isDone => m_Done;
        public float progress { get; internal set; }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add
            {
                bool now;
                lock (this) { now = m_Done; if (!now) m_Completed += value; }
                if (now) value(this);
            }
            remove { lock (this) m_Completed -= value; }
        }

        public AsyncOperation() { }

        /// <summary>Starts polling: each frame the loop calls poll until it returns true, then completes.</summary>
        internal AsyncOperation(Func<bool> poll)
        {
            m_Poll = poll;
            lock (s_Pending) s_Pending.Add(this);
        }

        internal void Complete()
        {
            if (m_Done) return;
            m_OnDone?.Invoke();
            progress = 1f;
            lock (s_Pending) s_Pending.Remove(this);
            Action<AsyncOperation> c;
            lock (this)
            {
                if (m_Done) return;
                m_Done = true;
                c = m_Completed;
                m_Completed = null;
            }
            try { c?.Invoke(this); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void PollAll()
        {
            AsyncOperation[] pending;
            lock (s_Pending) pending = s_Pending.ToArray();
            foreach (var op in pending)
            {
                bool done;
                try { done = op.m_Poll == null || op.m_Poll(); }
                catch (Exception e) { Debug.LogException(e); done = true; }
                if (done) op.Complete();
            }
        }
    }
}
