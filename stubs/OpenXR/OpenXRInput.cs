// Stand-in for OpenXR's OpenXRInput (UnityEngine.XR.OpenXR.Input): haptics go nowhere without a headset.
using UnityEngine.InputSystem;

namespace UnityEngine.XR.OpenXR.Input
{
    public static class OpenXRInput
    {
        public static void SendHapticImpulse(InputAction action, float amplitude, float frequency, float duration,
            UnityEngine.InputSystem.InputDevice inputDevice = null) { }
    }
}
