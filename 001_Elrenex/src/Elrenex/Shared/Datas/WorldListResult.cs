/*
 * One page of worlds read from the items and total keys; Items stays null if the key is missing.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrenex.Shared.Datas
{
    /// <summary>
    /// A page of worlds.
    /// </summary>
    public class WorldListResult
    {
        [JsonProperty("items")] public List<WorldData> Items { get; set; }
        [JsonProperty("total")] public int Total { get; set; }
    }
}
