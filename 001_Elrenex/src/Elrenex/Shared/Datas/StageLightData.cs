using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrenex.Shared.Datas
{
    /// <summary>
    /// Whether a world is a stage world, and its stage-light layout.
    /// </summary>
    public class StageLightData
    {
        [JsonProperty("is_stage_world")] public bool IsStageWorld { get; set; }
        [JsonProperty("stage_template")] public string StageTemplate { get; set; }
        [JsonProperty("stage_light_url")] public string StageLightUrl { get; set; }
    }
}
