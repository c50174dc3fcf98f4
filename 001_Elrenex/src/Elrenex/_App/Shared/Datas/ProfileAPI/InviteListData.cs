using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrenex._App.Shared.Datas.ProfileAPI
{
    /// <summary>
    /// A page of friend invitations.
    /// </summary>
    public class InviteListData
    {
        [JsonProperty("items")] public List<InviteData> Items { get; set; }
        [JsonProperty("total")] public int Total { get; set; }
    }
}
