/*
 * A post-processing toggle with nested bloom values; BloomSettings starts null.
 */
using System;

namespace Elrenex.Shared.Datas
{
    [Serializable]
    public class PostProcessingSettingsData
    {
        public bool IsUsePostProcessing { get; set; }
        public BloomSettingsData BloomSettings { get; set; }
    }
}
