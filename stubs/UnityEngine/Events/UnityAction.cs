// Stand-in for UnityEngine.Events.UnityAction: a listener delegate.
namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
