// Stand-in for Fusion KCC addon's KCCUtility: look-rotation clamping helpers.
using UnityEngine;

namespace Fusion.Addons.KCC
{
    public static class KCCUtility
    {
        public static Vector2 GetClampedEulerLookRotationDelta(Vector2 lookRotation, Vector2 lookRotationDelta, float minPitch, float maxPitch)
        {
            float pitch = Mathf.Clamp(lookRotation.x + lookRotationDelta.x, minPitch, maxPitch);
            return new Vector2(pitch - lookRotation.x, lookRotationDelta.y);
        }

        public static void ClampLookRotationAngles(ref float pitch, ref float yaw)
        {
            pitch = Mathf.Clamp(pitch, -90f, 90f);
            yaw = Mathf.Repeat(yaw + 180f, 360f) - 180f;
        }
    }
}
