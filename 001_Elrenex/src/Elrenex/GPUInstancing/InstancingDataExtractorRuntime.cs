using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Elrenex.GPUInstancing
{
    /// <summary>
    /// Turns scene mesh renderers into instanced draws: renderers that share a mesh, material,
    /// sub-mesh and layer become one InstanceGroup, their own renderer is switched off, and the
    /// groups are drawn with Graphics.DrawMeshInstanced each frame. The data goes to the scene's
    /// VFX_EnvironmentController for its shader cues.
    /// </summary>
    public class InstancingDataExtractorRuntime : MonoBehaviour
    {
        private const int MaxInstancesPerDraw = 1023;
        private const int RenderersPerFrame = 64;

        [SerializeField] private bool _includeLightmappedRenderers;

        private InstancingData _instancingData;
        private readonly Dictionary<string, InstanceGroup> _groupsByKey = new();
        private readonly Dictionary<InstanceGroup, Matrix4x4[]> _matrices = new();
        private readonly List<MeshRenderer> _hiddenRenderers = new();

        /// <summary>
        /// Lightmapped renderers keep their baked light only if their lightmap data is drawn too,
        /// so they are instanced only when asked for.
        /// </summary>
        public void ConfigureRuntimeOptions(bool includeLightmappedRenderers)
        {
            _includeLightmappedRenderers = includeLightmappedRenderers;
        }

        /// <summary>
        /// Drops every group and gives the hidden renderers back their own drawing.
        /// </summary>
        public void ClearInstancingData()
        {
            foreach (var renderer in _hiddenRenderers)
            {
                if (renderer != null)
                    renderer.enabled = true;
            }

            _hiddenRenderers.Clear();
            _groupsByKey.Clear();
            _matrices.Clear();
            if (_instancingData != null)
                _instancingData.instanceGroups.Clear();
        }

        /// <summary>
        /// Adds the renderers to the groups, a few per frame. Renderers that are off, have no mesh
        /// or material, or are lightmapped while that is not allowed are left as they are.
        /// </summary>
        public async UniTask GenerateInstancingDataAsync(MeshRenderer[] renderers)
        {
            _instancingData ??= ScriptableObject.CreateInstance<InstancingData>();

            for (int i = 0; i < renderers.Length; i++)
            {
                var renderer = renderers[i];
                if (i > 0 && i % RenderersPerFrame == 0)
                    await UniTask.Yield();

                if (renderer == null || !renderer.enabled || !renderer.gameObject.activeInHierarchy)
                    continue;
                if (renderer.lightmapIndex >= 0 && !_includeLightmappedRenderers)
                    continue;

                var mesh = renderer.GetComponent<MeshFilter>()?.sharedMesh;
                var materials = renderer.sharedMaterials;
                if (mesh == null || materials.Length == 0)
                    continue;

                for (int subMesh = 0; subMesh < materials.Length; subMesh++)
                {
                    var material = materials[subMesh];
                    if (material == null)
                        continue;

                    GetOrCreateGroup(mesh, material, subMesh, renderer.gameObject.layer).instances.Add(new InstanceTransform
                    {
                        rotation = renderer.transform.rotation,
                        localToWorldMatrix = renderer.transform.localToWorldMatrix,
                        lightmapIndex = renderer.lightmapIndex,
                        lightmapScaleOffset = renderer.lightmapScaleOffset,
                        sourceRendererInstanceId = renderer.GetInstanceID()
                    });
                }

                renderer.enabled = false;
                _hiddenRenderers.Add(renderer);
            }

            _matrices.Clear();
            foreach (var group in _instancingData.instanceGroups)
                _matrices[group] = group.instances.ConvertAll(instance => instance.localToWorldMatrix).ToArray();

            var vfxController = FindObjectOfType<VFX_EnvironmentController>();
            if (vfxController != null)
                vfxController.SetInstancingData(_instancingData);
        }

        private InstanceGroup GetOrCreateGroup(Mesh mesh, Material material, int subMeshIndex, int layer)
        {
            var key = $"{mesh.GetInstanceID()}_{material.GetInstanceID()}_{subMeshIndex}_{layer}";
            if (_groupsByKey.TryGetValue(key, out var group))
                return group;

            group = new InstanceGroup
            {
                key = key,
                mesh = mesh,
                material = material,
                subMeshIndex = subMeshIndex,
                layer = layer,
                instances = new List<InstanceTransform>(),
                supportsInstancing = true
            };
            material.enableInstancing = true;
            _groupsByKey[key] = group;
            _instancingData.instanceGroups.Add(group);
            return group;
        }

        private void Update()
        {
            foreach (var pair in _matrices)
            {
                var group = pair.Key;
                var matrices = pair.Value;
                for (int start = 0; start < matrices.Length; start += MaxInstancesPerDraw)
                {
                    var count = Mathf.Min(MaxInstancesPerDraw, matrices.Length - start);
                    var batch = new Matrix4x4[count];
                    System.Array.Copy(matrices, start, batch, 0, count);
                    Graphics.DrawMeshInstanced(group.mesh, group.subMeshIndex, group.material, batch, count, group.propertyBlock);
                }
            }
        }
    }
}
