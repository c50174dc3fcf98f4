using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrenex._App.Shared.Datas.ProfileAPI
{
    /// <summary>
    /// The users the signed-in user blocked.
    /// </summary>
    public class BlockListData
    {
        [JsonProperty("items")] public List<BlockData> Items { get; set; }
        [JsonProperty("total")] public int Total { get; set; }
    }
}
