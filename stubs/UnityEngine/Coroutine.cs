// Stand-in for UnityEngine.Coroutine: a running coroutine of a MonoBehaviour, stepped by the frame loop
// (null, WaitForSeconds, WaitForFixedUpdate, WaitForEndOfFrame, nested IEnumerator/Coroutine, AsyncOperation).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> s_Running = new List<Coroutine>();
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal string m_MethodName;
        internal bool m_Done;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        object m_Wait;
        int m_Frame;
        float m_ResumeAt;

        Coroutine() { }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine { m_Owner = owner, m_Root = routine, m_MethodName = methodName };
            c.m_Stack.Push(routine);
            s_Running.Add(c);
            c.Advance();
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            foreach (var c in s_Running.ToArray())
                if (c.m_Owner == (object)owner && which(c)) c.Finish();
        }

        void Finish()
        {
            m_Done = true;
            m_Stack.Clear();
            s_Running.Remove(this);
        }

        void Advance()
        {
            while (m_Stack.Count > 0)
            {
                var top = m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, m_Owner); Finish(); return; }
                if (m_Done) return;
                if (!moved) { m_Stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { m_Stack.Push(nested); continue; }
                m_Wait = y;
                m_Frame = Time.frameCount;
                if (y is WaitForSeconds w) m_ResumeAt = Time.time + w.m_Seconds;
                return;
            }
            Finish();
        }

        bool ReadyInUpdate()
        {
            switch (m_Wait)
            {
                case WaitForEndOfFrame _:
                case WaitForFixedUpdate _:
                    return false;
                case WaitForSeconds _:
                    return Time.time >= m_ResumeAt;
                case Coroutine other:
                    return other.m_Done;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    return Time.frameCount > m_Frame;
            }
        }

        static void Step(Func<Coroutine, bool> ready)
        {
            foreach (var c in s_Running.ToArray())
            {
                if (c.m_Done || !s_Running.Contains(c)) continue;
                if (c.m_Owner == null || c.m_Owner.m_Destroyed) { c.Finish(); continue; }
                if (ready(c)) c.Advance();
            }
        }

        internal static void StepUpdate() => Step(c => c.ReadyInUpdate());
        internal static void StepFixedUpdate() => Step(c => c.m_Wait is WaitForFixedUpdate);
        internal static void StepEndOfFrame() => Step(c => c.m_Wait is WaitForEndOfFrame);
    }
}
