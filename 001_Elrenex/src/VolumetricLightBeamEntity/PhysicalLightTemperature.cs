/*
 * Gathers per-instance beam data for batched drawing, and defines the key used to tell batches
 * apart. BeamBatchAccumulator holds parallel lists: one matrix plus one Vector4 per shader
 * property for each added beam. All lists grow together through Add and are emptied together
 * through Clear, so the same index always refers to the same beam in every list. BeamRenderKey
 * identifies a batch by mesh, material, sub-mesh index and layer. Equality and hashing depend on
 * instance IDs captured when the key is built.
 */
using UnityEngine;

namespace VolumetricLightBeamEntity
{
	/// <summary>
	/// Invariant: every list has the same Count. Add appends exactly one entry to each list and
	/// Clear empties all of them. A list added to one method but not the other breaks the index
	/// alignment. Each list starts with capacity 1024 and grows past that as needed.
	/// </summary>
	internal sealed class BeamBatchAccumulator
	{
		/// <summary>
		/// One transform per beam. It has no entry in BeamShaderPropertyIds. The other 33 lists
		/// match property IDs by name.
		/// </summary>
		public readonly System.Collections.Generic.List<Matrix4x4> matrices = new(1024);
		public readonly System.Collections.Generic.List<Vector4> colorAndIntensity = new(1024);
		public readonly System.Collections.Generic.List<Vector4> gradientColor0 = new(1024);
		public readonly System.Collections.Generic.List<Vector4> gradientColor1 = new(1024);
		public readonly System.Collections.Generic.List<Vector4> gradientColor2 = new(1024);
		public readonly System.Collections.Generic.List<Vector4> gradientColor3 = new(1024);
		public readonly System.Collections.Generic.List<Vector4> coneData0 = new(1024);
		public readonly System.Collections.Generic.List<Vector4> coneData1 = new(1024);
		public readonly System.Collections.Generic.List<Vector4> attenuationAndNoise = new(1024);
		public readonly System.Collections.Generic.List<Vector4> noiseVelocityAndScale = new(1024);
		public readonly System.Collections.Generic.List<Vector4> modeAndFlags = new(1024);
		public readonly System.Collections.Generic.List<Vector4> misc = new(1024);
		public readonly System.Collections.Generic.List<Vector4> tiltAndCap = new(1024);
		public readonly System.Collections.Generic.List<Vector4> skewingForwardWs = new(1024);
		public readonly System.Collections.Generic.List<Vector4> clippingPlaneWs = new(1024);
		public readonly System.Collections.Generic.List<Vector4> occlusionPlaneWs = new(1024);
		public readonly System.Collections.Generic.List<Vector4> occlusionData = new(1024);
		public readonly System.Collections.Generic.List<Vector4> cookieShadow = new(1024);

		public readonly System.Collections.Generic.List<Vector4> stageLightColorAAndStartTime = new(1024);
		public readonly System.Collections.Generic.List<Vector4> stageLightColorBAndDuration = new(1024);
		public readonly System.Collections.Generic.List<Vector4> stageLightColorEffectParams = new(1024);
		public readonly System.Collections.Generic.List<Vector4> stageLightIntensityEffectParams0 = new(1024);
		public readonly System.Collections.Generic.List<Vector4> stageLightIntensityEffectParams1 = new(1024);
		public readonly System.Collections.Generic.List<Vector4> stageLightLightIntensityEffectParams0 = new(1024);
		public readonly System.Collections.Generic.List<Vector4> stageLightLightIntensityEffectParams1 = new(1024);
		public readonly System.Collections.Generic.List<Vector4> stageLightMotionEffectParams0 = new(1024);
		public readonly System.Collections.Generic.List<Vector4> stageLightMotionEffectParams1 = new(1024);
		public readonly System.Collections.Generic.List<Vector4> stageLightMotionEffectParams2 = new(1024);
		public readonly System.Collections.Generic.List<Vector4> stageLightPatternEffectParams0 = new(1024);
		public readonly System.Collections.Generic.List<Vector4> stageLightPatternEffectParams1 = new(1024);
		public readonly System.Collections.Generic.List<Vector4> stageLightPatternEffectParams2 = new(1024);
		public readonly System.Collections.Generic.List<Vector4> stageLightShapeEffectParams0 = new(1024);
		public readonly System.Collections.Generic.List<Vector4> stageLightShapeEffectParams1 = new(1024);
		public readonly System.Collections.Generic.List<Vector4> stageLightShapeEffectParams2 = new(1024);

		/// <summary>
		/// List.Clear keeps the existing capacity. Clearing and refilling each batch therefore
		/// reuses the storage that was already allocated.
		/// </summary>
		public void Clear()
		{
			matrices.Clear();
			colorAndIntensity.Clear();
			gradientColor0.Clear();
			gradientColor1.Clear();
			gradientColor2.Clear();
			gradientColor3.Clear();
			coneData0.Clear();
			coneData1.Clear();
			attenuationAndNoise.Clear();
			noiseVelocityAndScale.Clear();
			modeAndFlags.Clear();
			misc.Clear();
			tiltAndCap.Clear();
			skewingForwardWs.Clear();
			clippingPlaneWs.Clear();
			occlusionPlaneWs.Clear();
			occlusionData.Clear();
			cookieShadow.Clear();

			stageLightColorAAndStartTime.Clear();
			stageLightColorBAndDuration.Clear();
			stageLightColorEffectParams.Clear();
			stageLightIntensityEffectParams0.Clear();
			stageLightIntensityEffectParams1.Clear();
			stageLightLightIntensityEffectParams0.Clear();
			stageLightLightIntensityEffectParams1.Clear();
			stageLightMotionEffectParams0.Clear();
			stageLightMotionEffectParams1.Clear();
			stageLightMotionEffectParams2.Clear();
			stageLightPatternEffectParams0.Clear();
			stageLightPatternEffectParams1.Clear();
			stageLightPatternEffectParams2.Clear();
			stageLightShapeEffectParams0.Clear();
			stageLightShapeEffectParams1.Clear();
			stageLightShapeEffectParams2.Clear();
		}

		/// <summary>
		/// Appends one beam: the matrix goes to matrices, and each float4 field of the payload goes
		/// to the list with the same name. For example, after three calls on a cleared accumulator
		/// every list holds exactly three entries. A new payload field needs a new list, a line
		/// here and a line in Clear.
		/// </summary>
		public void Add(in Matrix4x4 matrix, in BeamGpuPayload payload)
		{
			matrices.Add(matrix);
			colorAndIntensity.Add(ToVector4(payload.colorAndIntensity));
			gradientColor0.Add(ToVector4(payload.gradientColor0));
			gradientColor1.Add(ToVector4(payload.gradientColor1));
			gradientColor2.Add(ToVector4(payload.gradientColor2));
			gradientColor3.Add(ToVector4(payload.gradientColor3));
			coneData0.Add(ToVector4(payload.coneData0));
			coneData1.Add(ToVector4(payload.coneData1));
			attenuationAndNoise.Add(ToVector4(payload.attenuationAndNoise));
			noiseVelocityAndScale.Add(ToVector4(payload.noiseVelocityAndScale));
			modeAndFlags.Add(ToVector4(payload.modeAndFlags));
			misc.Add(ToVector4(payload.misc));
			tiltAndCap.Add(ToVector4(payload.tiltAndCap));
			skewingForwardWs.Add(ToVector4(payload.skewingForwardWs));
			clippingPlaneWs.Add(ToVector4(payload.clippingPlaneWs));
			occlusionPlaneWs.Add(ToVector4(payload.occlusionPlaneWs));
			occlusionData.Add(ToVector4(payload.occlusionData));
			cookieShadow.Add(ToVector4(payload.cookieShadow));

			stageLightColorAAndStartTime.Add(ToVector4(payload.stageLightColorAAndStartTime));
			stageLightColorBAndDuration.Add(ToVector4(payload.stageLightColorBAndDuration));
			stageLightColorEffectParams.Add(ToVector4(payload.stageLightColorEffectParams));
			stageLightIntensityEffectParams0.Add(ToVector4(payload.stageLightIntensityEffectParams0));
			stageLightIntensityEffectParams1.Add(ToVector4(payload.stageLightIntensityEffectParams1));
			stageLightLightIntensityEffectParams0.Add(ToVector4(payload.stageLightLightIntensityEffectParams0));
			stageLightLightIntensityEffectParams1.Add(ToVector4(payload.stageLightLightIntensityEffectParams1));
			stageLightMotionEffectParams0.Add(ToVector4(payload.stageLightMotionEffectParams0));
			stageLightMotionEffectParams1.Add(ToVector4(payload.stageLightMotionEffectParams1));
			stageLightMotionEffectParams2.Add(ToVector4(payload.stageLightMotionEffectParams2));
			stageLightPatternEffectParams0.Add(ToVector4(payload.stageLightPatternEffectParams0));
			stageLightPatternEffectParams1.Add(ToVector4(payload.stageLightPatternEffectParams1));
			stageLightPatternEffectParams2.Add(ToVector4(payload.stageLightPatternEffectParams2));
			stageLightShapeEffectParams0.Add(ToVector4(payload.stageLightShapeEffectParams0));
			stageLightShapeEffectParams1.Add(ToVector4(payload.stageLightShapeEffectParams1));
			stageLightShapeEffectParams2.Add(ToVector4(payload.stageLightShapeEffectParams2));
		}

		/// <summary>
		/// Copies the components one by one into Unity's Vector4 type. For example, float4(1, 2, 3,
		/// 4) becomes Vector4(1, 2, 3, 4).
		/// </summary>
		private static Vector4 ToVector4(Unity.Mathematics.float4 v)
		{
			return new Vector4(v.x, v.y, v.z, v.w);
		}
	}

	/// <summary>
	/// Two beams belong in the same batch only when their keys are equal. That requires the same
	/// mesh, material, sub-mesh index and layer.
	/// </summary>
	internal readonly struct BeamRenderKey : System.IEquatable<BeamRenderKey>
	{
		public readonly Mesh mesh;
		public readonly Material material;
		public readonly int subMeshIndex;
		public readonly int layer;
		private readonly int meshId;
		private readonly int materialId;

		public BeamRenderKey(Mesh mesh, Material material, int subMeshIndex, int layer)
		{
			this.mesh = mesh;
			this.material = material;
			this.subMeshIndex = subMeshIndex;
			this.layer = layer;
			// A null mesh or material gets ID 0, so two keys that both have a null mesh match on
			// that field. The IDs are read once here, which spares Equals and GetHashCode from
			// calling into Unity objects.
			this.meshId = mesh != null ? mesh.GetInstanceID() : 0;
			this.materialId = material != null ? material.GetInstanceID() : 0;
		}

		/// <summary>
		/// Compares the cached IDs and the two ints, not the stored mesh and material references.
		/// This keeps the result consistent with GetHashCode.
		/// </summary>
		public bool Equals(BeamRenderKey other)
		{
			return meshId == other.meshId &&
				materialId == other.materialId &&
				subMeshIndex == other.subMeshIndex &&
				layer == other.layer;
		}

		public override bool Equals(object obj)
		{
			return obj is BeamRenderKey other && Equals(other);
		}

		/// <summary>
		/// Starts at 17 and, for each field, multiplies by 31 and adds the field. With every field
		/// at zero, the result is 17 × 31⁴ = 17 × 923521 = 15699857. Equal keys always produce
		/// equal hashes, because both methods use the same four values.
		/// </summary>
		public override int GetHashCode()
		{
			// Real instance IDs can push the product past int range. Unchecked lets the value wrap
			// around instead of throwing when overflow checking is enabled.
			unchecked
			{
				int hash = 17;
				hash = (hash * 31) + meshId;
				hash = (hash * 31) + materialId;
				hash = (hash * 31) + subMeshIndex;
				hash = (hash * 31) + layer;
				return hash;
			}
		}
	}
}
