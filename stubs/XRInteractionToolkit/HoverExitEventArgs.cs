// Stand-in for the XR Interaction Toolkit's HoverExitEventArgs.
namespace UnityEngine.XR.Interaction.Toolkit
{
    public class HoverExitEventArgs
    {
        public IXRInteractable interactableObject { get; set; }
    }
}
