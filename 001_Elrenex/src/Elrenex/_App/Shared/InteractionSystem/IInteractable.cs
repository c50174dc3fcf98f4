using UnityEngine;

namespace Elrenex._App.Shared.InteractionSystem
{
    /// <summary>
    /// A component told when a hand tool starts or stops interacting with its hotspot, and when
    /// the grabbing hand teleports.
    /// </summary>
    public interface IInteractable
    {
        void StartInteraction(HandTool tool, Hotspot hotspot);
        void StopInteraction(HandTool tool, Hotspot hotspot);
        void OnGrabbingHandTeleported(Vector3 delta);
    }
}
