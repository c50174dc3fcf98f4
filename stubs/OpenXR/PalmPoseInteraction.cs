// Stand-in for OpenXR's PalmPoseInteraction feature.
namespace UnityEngine.XR.OpenXR.Features.Interactions
{
    public class PalmPoseInteraction : UnityEngine.XR.OpenXR.Features.OpenXRFeature { }
}
