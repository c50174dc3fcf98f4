// Stand-in for UnityEngine.Events.UnityEvent: an event with runtime listeners, invoked in the order added.
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke()
        {
            foreach (UnityAction d in Snapshot()) d();
        }
    }
}
