// Stand-in for the XR Interaction Toolkit's HoverEnterEventArgs.
namespace UnityEngine.XR.Interaction.Toolkit
{
    public class HoverEnterEventArgs
    {
        public IXRInteractable interactableObject { get; set; }
    }
}
