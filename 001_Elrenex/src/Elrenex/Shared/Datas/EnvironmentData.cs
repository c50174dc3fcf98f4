using System;
using System.Collections.Generic;

namespace Elrenex.Shared.Datas
{
    /// <summary>
    /// One environment of a world layout: its addressable scene and the settings of each category.
    /// </summary>
    [Serializable]
    public class EnvironmentData
    {
        public string Id;
        public bool IsDefault;
        public string DefaultLocomotion;
        public ResourceData Scene;
        public List<EntityData> Entities;
        public LightSettingsData LightSettings;
        public List<WeatherSettings> WeatherSettings;
        public SkyboxSettingsData SkyboxSettings;
        public PostProcessingSettingsData PostProcessingSettings;
        public FogSettingsData FogSettings;
        public TimeSettingsData TimeSettings;
        public BgSoundSettings BgSoundSettings;
        public StageLightSystemRuntimeData stageLightSystemRuntimeData;
    }
}
