// Stand-in for the XR Interaction Toolkit's XRBaseInteractable: a component rays can hover.
namespace UnityEngine.XR.Interaction.Toolkit
{
    public class XRBaseInteractable : MonoBehaviour, IXRInteractable
    {
        public enum MovementType { VelocityTracking, Kinematic, Instantaneous }
        public enum DistanceCalculationMode { TransformPosition, InteractableColliderPosition, InteractableCollidersVolume }

        public DistanceCalculationMode distanceCalculationMode { get; set; }
    }
}
