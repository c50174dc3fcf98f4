// Stand-in for Fusion XR Shared's Touch.Toucher: the component that touches ITouchable objects.
using UnityEngine;

namespace Fusion.XR.Shared.Touch
{
    public class Toucher : MonoBehaviour
    {
    }
}
