/*
 * Caches the integer shader property IDs for the beam shader properties, so callers can set
 * per-instance data by ID instead of by string name. Unity's Shader.PropertyToID maps each name to
 * an ID that stays the same for the whole session. Each field is resolved once, when the class is
 * first used, and the values are shared by all users. The IDs fall into three groups: the beam's
 * own data, the stage-light effect parameters, and a time value.
 */
using UnityEngine;

namespace VolumetricLightBeamEntity
{
	/// <summary>
	/// Each string must match the property name in the shader exactly, including the "_VLBE_"
	/// prefix and case. A misspelled name still returns a valid ID, so nothing fails, but the
	/// shader never sees the data.
	/// </summary>
	public static class BeamShaderPropertyIds
	{
		/// <summary>
		/// These seventeen IDs, from ColorAndIntensity through CookieShadow, each correspond
		/// one-to-one to a Vector4 list with the same name in BeamBatchAccumulator.
		/// </summary>
		public static readonly int ColorAndIntensity = Shader.PropertyToID("_VLBE_ColorAndIntensity");
		public static readonly int GradientColor0 = Shader.PropertyToID("_VLBE_GradientColor0");
		public static readonly int GradientColor1 = Shader.PropertyToID("_VLBE_GradientColor1");
		public static readonly int GradientColor2 = Shader.PropertyToID("_VLBE_GradientColor2");
		public static readonly int GradientColor3 = Shader.PropertyToID("_VLBE_GradientColor3");
		public static readonly int ConeData0 = Shader.PropertyToID("_VLBE_ConeData0");
		public static readonly int ConeData1 = Shader.PropertyToID("_VLBE_ConeData1");
		public static readonly int AttenuationAndNoise = Shader.PropertyToID("_VLBE_AttenuationAndNoise");
		public static readonly int NoiseVelocityAndScale = Shader.PropertyToID("_VLBE_NoiseVelocityAndScale");
		public static readonly int ModeAndFlags = Shader.PropertyToID("_VLBE_ModeAndFlags");
		public static readonly int Misc = Shader.PropertyToID("_VLBE_Misc");
		public static readonly int TiltAndCap = Shader.PropertyToID("_VLBE_TiltAndCap");
		public static readonly int SkewingForwardWs = Shader.PropertyToID("_VLBE_SkewingForwardWS");
		public static readonly int ClippingPlaneWs = Shader.PropertyToID("_VLBE_ClippingPlaneWS");
		public static readonly int OcclusionPlaneWs = Shader.PropertyToID("_VLBE_OcclusionPlaneWS");
		public static readonly int OcclusionData = Shader.PropertyToID("_VLBE_OcclusionData");
		public static readonly int CookieShadow = Shader.PropertyToID("_VLBE_CookieShadow");

		/// <summary>
		/// The stage-light IDs split each effect's data into numbered four-component slots, for
		/// example Motion uses 0 to 2. Each of these sixteen IDs also has a matching list in
		/// BeamBatchAccumulator.
		/// </summary>
		public static readonly int StageLightColorAAndStartTime = Shader.PropertyToID("_VLBE_StageLightColorAAndStartTime");
		public static readonly int StageLightColorBAndDuration = Shader.PropertyToID("_VLBE_StageLightColorBAndDuration");
		public static readonly int StageLightColorEffectParams = Shader.PropertyToID("_VLBE_StageLightColorEffectParams");

		public static readonly int StageLightIntensityEffectParams0 = Shader.PropertyToID("_VLBE_StageLightIntensityEffectParams0");
		public static readonly int StageLightIntensityEffectParams1 = Shader.PropertyToID("_VLBE_StageLightIntensityEffectParams1");

		public static readonly int StageLightLightIntensityEffectParams0 = Shader.PropertyToID("_VLBE_StageLightLightIntensityEffectParams0");
		public static readonly int StageLightLightIntensityEffectParams1 = Shader.PropertyToID("_VLBE_StageLightLightIntensityEffectParams1");

		public static readonly int StageLightMotionEffectParams0 = Shader.PropertyToID("_VLBE_StageLightMotionEffectParams0");
		public static readonly int StageLightMotionEffectParams1 = Shader.PropertyToID("_VLBE_StageLightMotionEffectParams1");
		public static readonly int StageLightMotionEffectParams2 = Shader.PropertyToID("_VLBE_StageLightMotionEffectParams2");

		public static readonly int StageLightPatternEffectParams0 = Shader.PropertyToID("_VLBE_StageLightPatternEffectParams0");
		public static readonly int StageLightPatternEffectParams1 = Shader.PropertyToID("_VLBE_StageLightPatternEffectParams1");
		public static readonly int StageLightPatternEffectParams2 = Shader.PropertyToID("_VLBE_StageLightPatternEffectParams2");

		public static readonly int StageLightShapeEffectParams0 = Shader.PropertyToID("_VLBE_StageLightShapeEffectParams0");
		public static readonly int StageLightShapeEffectParams1 = Shader.PropertyToID("_VLBE_StageLightShapeEffectParams1");
		public static readonly int StageLightShapeEffectParams2 = Shader.PropertyToID("_VLBE_StageLightShapeEffectParams2");

		/// <summary>
		/// Time is the only ID here with no per-instance list in BeamBatchAccumulator.
		/// </summary>
		public static readonly int Time = Shader.PropertyToID("_VLBE_Time");
	}
}
