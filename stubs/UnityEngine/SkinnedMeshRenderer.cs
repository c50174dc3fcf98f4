// Stand-in for UnityEngine.SkinnedMeshRenderer: a renderer with a mesh, bones and blend-shape weights; nothing is skinned.
using System.Collections.Generic;

namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        private readonly Dictionary<int, float> _blendShapeWeights = new Dictionary<int, float>();

        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public bool updateWhenOffscreen { get; set; }

        public void SetBlendShapeWeight(int index, float value) => _blendShapeWeights[index] = value;
        public float GetBlendShapeWeight(int index) => _blendShapeWeights.TryGetValue(index, out var w) ? w : 0f;
    }
}
