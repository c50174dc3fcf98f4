// Stand-in for the XR Interaction Toolkit's XRInteractorLineVisual: the ray's line and reticle.
namespace UnityEngine.XR.Interaction.Toolkit
{
    public class XRInteractorLineVisual : MonoBehaviour
    {
        public GameObject reticle { get; set; }
    }
}
