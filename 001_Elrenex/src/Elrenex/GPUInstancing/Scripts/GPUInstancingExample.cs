using System.Collections.Generic;
using UnityEngine;

namespace Elrenex.GPUInstancing.Scripts
{
    /// <summary>
    /// Draws every instance group each frame with Graphics.DrawMeshInstanced; placement data is
    /// converted to matrices once in Start and reused unchanged.
    /// </summary>
    public class GPUInstancingExample : MonoBehaviour
    {
        public InstancingData instancingData;

        private const int MaxInstancesPerDraw = 1023;

        private List<Matrix4x4[]> allBatches = new();
        private List<Mesh> meshes = new();
        private List<Material> materials = new();
        private List<int> subMeshIndices = new();

        /// <summary>
        /// One matrix array per batch of at most 1023 instances, the most one DrawMeshInstanced
        /// call takes, so a larger group gives several batches; the four lists stay index-aligned,
        /// so entry i of each belongs to the same batch.
        /// </summary>
        void Start()
        {
            // Chuyển dữ liệu instancing thành Matrix4x4[][]
            foreach (var group in instancingData.instanceGroups)
            {
                int count = group.instances.Count;
                for (int start = 0; start < count; start += MaxInstancesPerDraw)
                {
                    Matrix4x4[] matrices = new Matrix4x4[Mathf.Min(MaxInstancesPerDraw, count - start)];
                    for (int i = 0; i < matrices.Length; i++)
                    {
                        var inst = group.instances[start + i];
                        matrices[i] = inst.localToWorldMatrix;
                    }

                    allBatches.Add(matrices);
                    meshes.Add(group.mesh);
                    materials.Add(group.material);
                    subMeshIndices.Add(group.subMeshIndex);
                }
            }
        }

        void Update()
        {
            // A null material skips its batch after warning; a material without instancing gets it
            // switched on and is drawn in the same frame.
            for (int i = 0; i < allBatches.Count; i++)
            {
                if (materials[i] == null || !materials[i].enableInstancing)
                {
                    Debug.LogWarning($"❌ Material '{materials[i]?.name}' không bật GPU Instancing. Hãy bật nó trong Inspector.");

                    if (materials[i] == null)
                    {
                        continue;
                    }

                    materials[i].enableInstancing = true;
                }

                Graphics.DrawMeshInstanced(
                    mesh: meshes[i],
                    submeshIndex: subMeshIndices[i],
                    material: materials[i],
                    matrices: allBatches[i]
                );
            }
        }
    }
}
