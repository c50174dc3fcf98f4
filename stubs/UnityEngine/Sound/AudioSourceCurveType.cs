// Stand-in for UnityEngine.AudioSourceCurveType.
namespace UnityEngine
{
    public enum AudioSourceCurveType { CustomRolloff = 0, SpatialBlend = 1, ReverbZoneMix = 2, Spread = 3 }
}
