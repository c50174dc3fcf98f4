// Stand-in for UnityEngine.Events.UnityEvent<T0>: an event with runtime listeners, invoked in the order added.
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> d in Snapshot()) d(arg0);
        }
    }
}
