using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrenex._App.Shared.Datas.ProfileAPI
{
    /// <summary>
    /// A page of short user entries.
    /// </summary>
    public class UserShortListData
    {
        [JsonProperty("items")] public List<UserShortData> Items { get; set; }
        [JsonProperty("total")] public int Total { get; set; }
    }
}
