/*
 * Ambient and directional light settings. Both intensities default to 1, and the colors are text
 * that starts null.
 */
using System;

namespace Elrenex.Shared.Datas
{
    [Serializable]
    public class LightSettingsData
    {
        public float AmbientIntensity { get; set; } = 1f;
        public string AmbientColor { get; set; }
        public float DirectionalLightIntensity { get; set; } = 1f;
        public string DirectionalLightColor { get; set; }
    }
}
