// Stand-in for OpenXR's OpenXRFeature (UnityEngine.XR.OpenXR.Features): a feature that can be switched on.
namespace UnityEngine.XR.OpenXR.Features
{
    public class OpenXRFeature : ScriptableObject
    {
        public bool enabled { get; set; }
    }
}
