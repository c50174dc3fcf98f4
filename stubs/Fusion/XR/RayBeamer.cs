// Stand-in for Fusion XR Shared's Locomotion.RayBeamer: the ray a hand casts for teleport and pointing.
using UnityEngine;

namespace Fusion.XR.Shared.Locomotion
{
    public class RayBeamer : MonoBehaviour
    {
    }
}
