// Stand-in for the XR Interaction Toolkit's XRGrabInteractable: grab settings only, no device grabs it here.
namespace UnityEngine.XR.Interaction.Toolkit
{
    public class XRGrabInteractable : XRBaseInteractable
    {
        public MovementType movementType { get; set; }
        public bool throwOnDetach { get; set; } = true;
        public bool useDynamicAttach { get; set; }
    }
}
