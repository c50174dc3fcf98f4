// Stand-in for UnityEngine.Events.UnityEventBase: holds the runtime listeners of an event (no persistent ones).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal List<Delegate> m_Listeners = new List<Delegate>();

        internal List<Delegate> Listeners => m_Listeners ??= new List<Delegate>();
        internal void Add(Delegate d) { if (d != null) Listeners.Add(d); }
        /// <summary>
        /// Only the last matching listener goes; Unity's RemoveListener removes every copy of that
        /// method.
        /// </summary>
        internal void Remove(Delegate d) { int i = Listeners.LastIndexOf(d); if (i >= 0) Listeners.RemoveAt(i); }
        internal Delegate[] Snapshot() => Listeners.ToArray();

        public void RemoveAllListeners() => Listeners.Clear();
        public int GetPersistentEventCount() => 0;
        public string GetPersistentMethodName(int index) => "";
        public Object GetPersistentTarget(int index) => null;
        public void SetPersistentListenerState(int index, UnityEventCallState state) { }
        public override string ToString() => base.ToString() + " " + GetType().FullName;
    }
}
