// Stand-in for the XR Interaction Toolkit's XRBaseController: a controller component.
namespace UnityEngine.XR.Interaction.Toolkit
{
    public class XRBaseController : MonoBehaviour
    {
        public bool SendHapticImpulse(float amplitude, float duration) => enabled;
    }
}
