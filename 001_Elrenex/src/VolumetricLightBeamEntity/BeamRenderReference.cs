/*
 * Class-based component holding the mesh, submesh index, material and layer a beam entity is drawn
 * with. The Preserve attribute keeps the parameterless constructor from being stripped.
 */
using System;
using UnityEngine;
using UnityEngine.Scripting;
using Unity.Entities;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// レンダリングに必要な最小限のコンポーネント構成のため、VLBEはメッシュ、レイヤー、マテリアルをクラスコンポーネントとして保持します。
    /// </summary>
    [Serializable]
    public sealed class BeamRenderReference : IComponentData
    {
        public Mesh mesh;
        public Material material;
        public int subMeshIndex;
        public int layer;

        [Preserve]
        public BeamRenderReference() { }
    }
}
