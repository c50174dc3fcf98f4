using System;
using System.Collections.Generic;

namespace Elrenex.Shared.Datas
{
    /// <summary>
    /// One weather of an environment; Intensity (0..1) is how far it moves the light and bloom
    /// toward its own values.
    /// </summary>
    [Serializable]
    public class WeatherSettings
    {
        public bool IsDefault;
        public float Intensity;
        public AudioSettings AudioSettings;
        public LightSettingsData LightSettings;
        public PostProcessingSettingsData PostProcessingSettings;
        public List<EffectSettingsDaTa> EffectSettings;
    }
}
