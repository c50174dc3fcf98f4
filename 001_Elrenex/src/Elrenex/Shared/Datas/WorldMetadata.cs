/*
 * Nested world metadata; stage_light_data becomes a StageLightData object and stays null when the
 * key is absent.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrenex.Shared.Datas
{
    /// <summary>
    /// Name and description of a world.
    /// </summary>
    public class WorldMetadata
    {
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("stage_light_data")] public StageLightData StageLightData { get; set; }
    }
}
