// Stand-in for Unity UI's UIBehaviour: the base of the UI components, a plain MonoBehaviour.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }
}
