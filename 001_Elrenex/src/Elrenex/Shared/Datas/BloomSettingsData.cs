/*
 * Serializable bloom values nested in PostProcessingSettingsData; all of them default to zero.
 */
using System;

namespace Elrenex.Shared.Datas
{
    [Serializable]
    public class BloomSettingsData
    {
        public float BloomIntensity { get; set; }
        public float BloomThreshold { get; set; }
        public float BloomRadius { get; set; }
    }
}
