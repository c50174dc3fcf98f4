/*
 * Turns designer-set category weights into 0..1 blend factors: how far weather pulls lighting and
 * bloom toward its targets, and how strongly time of day dims light, fog and skybox. The weights
 * live in a ScriptableObject asset loaded from Resources, with a fresh in-memory instance as
 * fallback when the asset is absent. Every resolver clamps its result to 0..1, so callers can use
 * it directly as a lerp factor.
 */
using UnityEngine;

namespace Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments
{
    [CreateAssetMenu(fileName = "EnvironmentFactorResolutionProfile", menuName = "TORREBEX/Environment/Factor Resolution Profile")]
    public sealed class EnvironmentFactorResolutionProfile : ScriptableObject
    {
        public const string ResourcesPath = "Environment/EnvironmentFactorResolutionProfile";
        /// <summary>
        /// Floor for weights used as divisors, so a zero or negative value never causes a division
        /// by zero.
        /// </summary>
        private const float MinimumBaseWeight = 0.01f;

        [Header("Category weights")]
        [Min(MinimumBaseWeight)]
        [Tooltip("Base authority of LIGHTING for Ambient/Directional fields. 1 keeps the standard formula. Higher values reduce weather influence; lower values make weather reach its lighting target sooner.")]
        public float LightingCategoryWeight = 1f;

        [Min(0f)]
        [Tooltip("Maximum influence multiplier of WEATHER. It is multiplied by WeatherSettings.Intensity. 0 disables weather influence, 1 uses the standard 0..1 blend, and values above 1 make weather reach its target sooner.")]
        public float WeatherCategoryWeight = 1f;

        [Min(MinimumBaseWeight)]
        [Tooltip("Base authority of POST_PROCESSING for Bloom fields. 1 keeps the standard formula. Higher values reduce weather bloom influence; lower values make weather reach its bloom target sooner.")]
        public float PostProcessingCategoryWeight = 1f;

        [Min(MinimumBaseWeight)]
        [Tooltip("Base authority of SKYBOX against TIME day/night modulation. 1 keeps the standard formula. Higher values keep the skybox brighter; lower values let TIME darken it sooner.")]
        public float SkyboxCategoryWeight = 1f;

        [Range(0f, 1f)]
        [Tooltip("Strength of TIME day/night modulation for Light, Fog and Skybox. 0 keeps the resolved environment fully visible at every time; 1 applies the complete TimeSettings.IntensityFactor.")]
        public float TimeCategoryWeight = 1f;

        public float ResolveWeatherLightBlend(float weatherIntensity)
        {
            return ResolveModifierBlend(weatherIntensity, WeatherCategoryWeight, LightingCategoryWeight);
        }

        public float ResolveWeatherPostProcessingBlend(float weatherIntensity)
        {
            return ResolveModifierBlend(weatherIntensity, WeatherCategoryWeight, PostProcessingCategoryWeight);
        }

        public float ResolveTimeVisibility(float timeIntensityFactor)
        {
            // Lerp from full visibility toward the clamped factor; with factor 0.2 and weight 0.5
            // the result is 1 - 0.5 * 0.8 = 0.6.
            return Mathf.Lerp(1f, Mathf.Clamp01(timeIntensityFactor), Mathf.Clamp01(TimeCategoryWeight));
        }

        public float ResolveSkyboxTimeVisibility(float timeIntensityFactor)
        {
            // Time weight divided by skybox weight: time 1 and skybox 2 give balance 0.5, so a
            // factor of 0 still leaves visibility 0.5; a skybox weight below the time weight
            // saturates balance at 1.
            float balance = Mathf.Clamp01(Mathf.Clamp01(TimeCategoryWeight) / Mathf.Max(MinimumBaseWeight, SkyboxCategoryWeight));
            return Mathf.Lerp(1f, Mathf.Clamp01(timeIntensityFactor), balance);
        }

        public static EnvironmentFactorResolutionProfile LoadOrCreateDefault()
        {
            EnvironmentFactorResolutionProfile profile = Resources.Load<EnvironmentFactorResolutionProfile>(ResourcesPath);
            if (profile != null)
            {
                return profile;
            }

            Debug.LogWarning("[EnvironmentFactorResolution] Missing Resources profile at 'Environment/EnvironmentFactorResolutionProfile'. Runtime defaults 1/1/1 will be used.");
            // The fallback instance is not saved as an asset; its field initialisers give every
            // weight 1.
            return CreateInstance<EnvironmentFactorResolutionProfile>();
        }

        private static float ResolveModifierBlend(float modifierIntensity, float modifierCategoryWeight, float baseCategoryWeight)
        {
            float intensity = Mathf.Clamp01(modifierIntensity);
            float baseWeight = Mathf.Max(MinimumBaseWeight, baseCategoryWeight);
            // Intensity 0.5, weather weight 1 and base weight 2 give 0.25, while base weight 0.5
            // gives 1, reaching the target at half intensity; a negative weather weight counts as
            // 0.
            float blend = intensity * Mathf.Max(0f, modifierCategoryWeight) / baseWeight;
            return Mathf.Clamp01(blend);
        }
    }
}
