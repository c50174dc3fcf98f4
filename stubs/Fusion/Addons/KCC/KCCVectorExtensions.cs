// Stand-in for Fusion KCC addon's vector extensions (OnlyXZ).
using UnityEngine;

namespace Fusion.Addons.KCC
{
    public static class KCCVectorExtensions
    {
        public static Vector3 OnlyXZ(this Vector3 vector) => new Vector3(vector.x, 0f, vector.z);
        public static Vector3 OnlyY(this Vector3 vector) => new Vector3(0f, vector.y, 0f);
    }
}
