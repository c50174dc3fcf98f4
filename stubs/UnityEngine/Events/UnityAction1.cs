// Stand-in for UnityEngine.Events.UnityAction<T0>: a listener delegate.
namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);
}
