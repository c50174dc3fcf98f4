/*
 * Builds fresh light and post-processing settings objects by blending base environment values
 * toward weather-specific values. Each base field comes from the environment data, else the
 * fallback settings object, else a literal default, so any input may be null. The weather side
 * contributes only when it has its own settings, and its weight comes from the profile as a
 * function of weather intensity. Colors are handled as HTML color strings: parsed, interpolated as
 * Color, and written back as "#RRGGBBAA".
 */
using Elrenex._App.Core.Settings.PostProcessing;
using Elrenex.Core.Settings.Light;
using Elrenex.Shared.Datas;
using UnityEngine;

namespace Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments
{
    public static class EnvironmentSettingsResolver
    {
        public static LightSettings ResolveLight(
            LightSettingsData lighting,
            WeatherSettings weather,
            LightSettings fallback,
            EnvironmentFactorResolutionProfile profile)
        {
            // A new ScriptableObject instance is created on every call; the caller receives it.
            var resolved = ScriptableObject.CreateInstance<LightSettings>();
            // Each field falls back separately, so data with only some values set still takes the
            // rest from the fallback.
            var baseAmbientIntensity = lighting?.AmbientIntensity ?? fallback?.AmbientIntensity ?? 1f;
            var baseAmbientColor = FirstValidColor(lighting?.AmbientColor, fallback?.AmbientColor, "#808080FF");
            var baseDirectionalIntensity = lighting?.DirectionalLightIntensity ?? fallback?.DirectionalLightIntensity ?? 1f;
            var baseDirectionalColor = FirstValidColor(lighting?.DirectionalLightColor, fallback?.DirectionalLightColor, "#FFFFFFFF");

            var weatherLight = weather?.LightSettings;
            // With no weather light settings the weight is 0 and every Lerp below returns the base
            // value unchanged.
            var weatherWeight = weatherLight != null
                ? profile.ResolveWeatherLightBlend(weather.Intensity)
                : 0f;

            // Example: base intensity 1, weather intensity 0.5, weight 0.4 gives 1 + (0.5 - 1) *
            // 0.4 = 0.8; Mathf.Max keeps the result from going negative.
            resolved.AmbientIntensity = Mathf.Max(
                0f,
                Mathf.Lerp(baseAmbientIntensity, weatherLight?.AmbientIntensity ?? baseAmbientIntensity, weatherWeight));
            resolved.AmbientColor = LerpColorString(baseAmbientColor, weatherLight?.AmbientColor, weatherWeight);
            resolved.DirectionalLightIntensity = Mathf.Max(
                0f,
                Mathf.Lerp(baseDirectionalIntensity, weatherLight?.DirectionalLightIntensity ?? baseDirectionalIntensity, weatherWeight));
            resolved.DirectionalLightColor = LerpColorString(baseDirectionalColor, weatherLight?.DirectionalLightColor, weatherWeight);

            return resolved;
        }

        public static PostProcessingSettings ResolvePostProcessing(
            PostProcessingSettingsData postProcessing,
            WeatherSettings weather,
            PostProcessingSettings fallback,
            EnvironmentFactorResolutionProfile profile)
        {
            var resolved = ScriptableObject.CreateInstance<PostProcessingSettings>();
            var baseIsUsePostProcessing = postProcessing?.IsUsePostProcessing ?? fallback?.IsUsePostProcessing ?? false;
            var baseBloomIntensity = postProcessing?.BloomSettings?.BloomIntensity ?? fallback?.BloomIntensity ?? 0f;
            var baseBloomThreshold = postProcessing?.BloomSettings?.BloomThreshold ?? fallback?.BloomThreshold ?? 0f;
            var baseBloomRadius = postProcessing?.BloomSettings?.BloomRadius ?? fallback?.BloomRadius ?? 0f;

            var weatherPostProcessing = weather?.PostProcessingSettings;
            // Weather post-processing counts only when it is switched on and has bloom settings;
            // otherwise the weight is 0.
            var hasWeatherPostProcessing = weatherPostProcessing?.IsUsePostProcessing == true &&
                                           weatherPostProcessing.BloomSettings != null;
            var weatherWeight = hasWeatherPostProcessing
                ? profile.ResolveWeatherPostProcessingBlend(weather.Intensity)
                : 0f;

            // Post-processing is turned on if the base enables it or if weather post-processing
            // applies with a positive weight.
            resolved.IsUsePostProcessing = baseIsUsePostProcessing || (hasWeatherPostProcessing && weatherWeight > 0f);
            resolved.BloomIntensity = Mathf.Max(
                0f,
                Mathf.Lerp(baseBloomIntensity, weatherPostProcessing?.BloomSettings?.BloomIntensity ?? baseBloomIntensity, weatherWeight));
            resolved.BloomThreshold = Mathf.Max(
                0f,
                Mathf.Lerp(baseBloomThreshold, weatherPostProcessing?.BloomSettings?.BloomThreshold ?? baseBloomThreshold, weatherWeight));
            // Radius is clamped to 0..1, unlike intensity and threshold, which are only kept from
            // going below zero.
            resolved.BloomRadius = Mathf.Clamp01(
                Mathf.Lerp(baseBloomRadius, weatherPostProcessing?.BloomSettings?.BloomRadius ?? baseBloomRadius, weatherWeight));

            return resolved;
        }

        private static string LerpColorString(string baseColorValue, string targetColorValue, float weight)
        {
            // An unparseable base becomes Color.gray; an unparseable or null target becomes the
            // base, so the result is the base color for any weight.
            if (!TryParseColor(baseColorValue, out var baseColor))
                baseColor = Color.gray;

            if (!TryParseColor(targetColorValue, out var targetColor))
                targetColor = baseColor;

            return $"#{ColorUtility.ToHtmlStringRGBA(Color.Lerp(baseColor, targetColor, Mathf.Clamp01(weight)))}";
        }

        /// <summary>
        /// Returns the first candidate that parses, normalized to "#RRGGBBAA" form, or the literal
        /// default if none do.
        /// </summary>
        private static string FirstValidColor(params string[] candidates)
        {
            foreach (var candidate in candidates)
            {
                if (TryParseColor(candidate, out var color))
                    return $"#{ColorUtility.ToHtmlStringRGBA(color)}";
            }

            return "#808080FF";
        }

        private static bool TryParseColor(string value, out Color color)
        {
            color = default;
            // Null or blank input returns false without parsing, and the value is trimmed before
            // ColorUtility parses it.
            return !string.IsNullOrWhiteSpace(value) &&
                   ColorUtility.TryParseHtmlString(value.Trim(), out color);
        }
    }
}
