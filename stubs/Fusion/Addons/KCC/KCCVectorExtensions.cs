// Stand-in for Fusion's vector and quaternion extension methods (OnlyXZ, OnlyY, IsZero, IsAlmostZero, IsNaN).
using UnityEngine;

namespace Fusion.Addons.KCC
{
    public static class KCCVectorExtensions
    {
        public static Vector3 OnlyXZ(this Vector3 vector) => new Vector3(vector.x, 0f, vector.z);

        public static Vector3 OnlyY(this Vector3 vector) => new Vector3(0f, vector.y, 0f);

        public static bool IsAlmostZero(this Vector3 vector, float tolerance = 0.01f) => vector.sqrMagnitude <= tolerance * tolerance;

        public static bool IsZero(this Vector2 vector) => vector.x == 0f && vector.y == 0f;

        public static bool IsZero(this Quaternion rotation) => rotation.x == 0f && rotation.y == 0f && rotation.z == 0f && rotation.w == 0f;

        public static bool IsNaN(this Quaternion rotation) => float.IsNaN(rotation.x) || float.IsNaN(rotation.y) || float.IsNaN(rotation.z) || float.IsNaN(rotation.w);
    }
}
