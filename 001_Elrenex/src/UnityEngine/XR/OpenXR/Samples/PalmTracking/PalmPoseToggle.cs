/*
 * Turns on the OpenXR palm pose interaction feature on Awake, if the OpenXR settings include it.
 */
using UnityEngine.XR.OpenXR.Features.Interactions;

namespace UnityEngine.XR.OpenXR.Samples.PalmTracking
{
    public class PalmPoseToggle : MonoBehaviour
    {
        void Awake()
        {
            var feature = OpenXRSettings.Instance.GetFeature<PalmPoseInteraction>();
            if (feature != null)
                feature.enabled = true;
        }
    }
}
