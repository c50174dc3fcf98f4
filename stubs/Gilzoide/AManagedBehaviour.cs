// Stand-in for Gilzoide Update Manager's AManagedBehaviour: registers itself with the UpdateManager while enabled.
using UnityEngine;

namespace Gilzoide.UpdateManager
{
    public abstract class AManagedBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable()
        {
            if (this is IUpdatable updatable) UpdateManager.Instance.Register(updatable);
        }

        protected virtual void OnDisable()
        {
            if (this is IUpdatable updatable && UpdateManager.Instance != null) UpdateManager.Instance.Unregister(updatable);
        }
    }
}
