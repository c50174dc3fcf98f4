// Stand-in for the GPU skinned-mesh instancing library's SkinnedMeshGPUInstancing: the crowd renderer; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Elrenex._App.Features.SkiinedMeshGPUI
{
    public class SkinnedMeshGPUInstancing : MonoBehaviour
    {
        public void SetupConfig(GPUSkinnedMeshComponent mesh, List<Vector3> spawnPositions, GameObject floor, Animation[] animations,
            bool moveAlongPath, Quaternion modelRotationOffset = default, float modelScale = 1f) { }
    }
}
