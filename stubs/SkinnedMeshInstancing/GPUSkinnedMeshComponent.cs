// Stand-in for the GPU skinned-mesh instancing library's GPUSkinnedMeshComponent: the baked meshes per LOD and their controller.
using System.Collections.Generic;
using UnityEngine;

namespace Elrenex._App.Features.SkiinedMeshGPUI
{
    public class GPUSkinnedMeshComponent : MonoBehaviour
    {
        public List<GPUSkinnedMesh> lods;
        public AnimationController anim;
        public float[] LOD_Radius_Ratios;

        public class GPUSkinnedMesh
        {
            public List<SkinnedMeshRenderer> skins;
        }
    }
}
