/*
 * Serializable data holders for the GPU instancing code. ScriptableObject assets list instance
 * groups and particle-system configs. Plain classes describe a mesh/material group and the
 * per-instance transforms it draws. A preset asset holds particle settings that
 * GPUParticleRenderer.ApplyPreset copies field by field onto a renderer, baking the preset's
 * gradient and curve into textures only when the matching use flag is on.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Elrenex.GPUInstancing
{
    [CreateAssetMenu(fileName = "InstancingData", menuName = "GPUInstancing/InstancingData")]
    public class InstancingData : ScriptableObject
    {
        public List<InstanceGroup> instanceGroups = new();
    }

    [CreateAssetMenu(fileName = "InstancingParticleSystemData", menuName = "GPUInstancing/InstancingParticleSystemData")]
    public class InstancingParticleSystemData : ScriptableObject
    {
        public List<ParticleSystemConfig> particleSystemConfigs = new();
    }

    [System.Serializable]
    public class InstanceGroup
    {
        public string key;
        public Mesh mesh;
        public Material material;
        public int subMeshIndex;
        public int layer;

        /// <summary>
        /// Per-instance placement and lightmap data for every copy drawn with this group's mesh,
        /// material and submesh.
        /// </summary>
        public List<InstanceTransform> instances;

        public bool supportsInstancing;
        public bool supportsLOD;
        public bool supportsFrustumCulling;

        public MaterialPropertyBlock propertyBlock;
    }

    /// <summary>
    /// Variant of InstanceGroup that stores the mesh and material as a name plus instance ID
    /// instead of object references, and drops the flags and property block.
    /// </summary>
    [System.Serializable]
    public class InstanceGroupSerializable
    {
        public string key;
        public string meshName;
        public int meshInstanceID;
        public string materialName;
        public int materialInstanceID;
        public int subMeshIndex;
        public int layer;
        public List<InstanceTransform> instances;
    }

    [System.Serializable]
    public class InstancingDataSerializable
    {
        public List<InstanceGroupSerializable> instanceGroups;
    }

    [System.Serializable]
    public class InstanceTransform
    {
        public Quaternion rotation;
        public Matrix4x4 localToWorldMatrix;

        public int lightmapIndex = -1; // 默认为 -1，表示没有光照贴图
        public Vector4 lightmapScaleOffset = Vector4.zero;  // 默认值为 Vector4.zero，不进行缩放偏移

        public int sourceRendererInstanceId; // 用于记录判断是否为同一个实例(判断一些基础属性是否一致)
    }

    [System.Serializable]
    public class ParticleSystemConfig
    {
        public ParticleSystem particleSystem;   // 粒子系统对象
        public bool disableOriginalParticleSystem; // 正在播放的粒子会等其播放完毕 不再播放
        public bool stopAndClearOriginal; // 粒子会停止播放 并且会清空粒子

        public GPUParticlePreset gPUParticlePreset;

    }

    [CreateAssetMenu(fileName = "GPUParticlePreset", menuName = "GPUInstancing/GPUParticlePreset")]
    public partial class GPUParticlePreset : ScriptableObject
    {
        /// <summary>
        /// Defaults match GPUParticleRenderer's field defaults; ApplyPreset copies these values
        /// without clamping, and the renderer's RebuildIfNeeded clamps them afterwards, e.g.
        /// maxParticles to 1..200000 and startLifetime to at least 0.01.
        /// </summary>
        public int maxParticles = 5000;
        public float emissionRate = 150f;
        public float startLifetime = 1.5f;
        public float startSpeed = 1.5f;
        public float startSize = 0.15f;
        public Color startColor = Color.white;
        public bool loop = true;
        public float duration = 5f;
        public int randomSeed = 1;
        public bool useColorOverLifetime = false;
        public Gradient colorOverLifetime = new Gradient();
        public bool useSizeOverLifetime = false;
        /// <summary>
        /// Defaults to a straight line from 1 at t=0 to 0 at t=1, so the baked size texture runs
        /// from full size down to zero when useSizeOverLifetime is on; BakeCurve also clamps every
        /// sample to 0..1.
        /// </summary>
        public AnimationCurve sizeOverLifetime = AnimationCurve.Linear(0, 1, 1, 0);
        public ShapeType shape = ShapeType.Sphere;
        public float sphereRadius = 0.1f;
        public float coneAngle = 25f;
        public float coneRadius = 0.05f;
        public Vector3 boxSize = Vector3.one;
    }
}
