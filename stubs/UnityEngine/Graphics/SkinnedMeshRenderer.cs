// Stand-in for UnityEngine.SkinnedMeshRenderer: a plain renderer with its bones and blend shape weights as values.
using System.Collections.Generic;

namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> m_Weights = new Dictionary<int, float>();
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public bool updateWhenOffscreen { get; set; }
        public SkinQuality quality { get; set; }
        public bool skinnedMotionVectors { get; set; } = true;
        public bool forceMatrixRecalculationPerRender { get; set; }
        public float GetBlendShapeWeight(int index) => m_Weights.TryGetValue(index, out var w) ? w : 0f;
        public void SetBlendShapeWeight(int index, float value) => m_Weights[index] = value;
        /// <summary>
        /// Copies only the shared mesh's vertices, unskinned, unlike Unity, which bakes the posed
        /// mesh.
        /// </summary>
        public void BakeMesh(Mesh mesh) { if (sharedMesh != null) mesh.vertices = sharedMesh.vertices; }
        public void BakeMesh(Mesh mesh, bool useScale) => BakeMesh(mesh);
    }
}
