// Stand-in for the GPU skinned-mesh instancing library's GPUSkeletonLODComponent: per-bone LOD levels.
using System.Linq;
using UnityEngine;

namespace Elrenex._App.Features.SkiinedMeshGPUI
{
    public class GPUSkeletonLODComponent : MonoBehaviour
    {
        /// <summary>No levels are authored in the stand-in: every bone is kept at every LOD (level 4), with no error.</summary>
        public int[] VerifyAndRetrieveBoneLODS(Transform[] bones, out string error)
        {
            error = null;
            return Enumerable.Repeat(4, bones.Length).ToArray();
        }
    }
}
