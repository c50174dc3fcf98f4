// Stand-in for the GPU skinned-mesh instancing library's BonePose: one bone's local position, rotation and scale.
using UnityEngine;

namespace Elrenex._App.Features.SkiinedMeshGPUI
{
    public struct BonePose
    {
        public Vector3 LocalPosition;
        public Quaternion LocalRotation;
        public Vector3 LocalScale;
    }
}
