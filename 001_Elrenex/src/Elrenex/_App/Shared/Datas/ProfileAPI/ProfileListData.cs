/*
 * A page of ProfileData items with a total. Items has no initializer, so it is null when the
 * payload omits it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrenex._App.Shared.Datas.ProfileAPI
{
    /// <summary>
    /// A page of profiles.
    /// </summary>
    public class ProfileListData
    {
        [JsonProperty("items")] public List<ProfileData> Items { get; set; }
        [JsonProperty("total")] public int Total { get; set; }
    }
}
