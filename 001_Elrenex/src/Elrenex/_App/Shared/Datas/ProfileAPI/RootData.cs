using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrenex._App.Shared.Datas.ProfileAPI
{
    /// <summary>
    /// The profile service reply for the signed-in user's own profile.
    /// </summary>
    public class RootData
    {
        [JsonProperty("status_code")] public int StatusCode { get; set; }
        [JsonProperty("status")] public string Status { get; set; }
        [JsonProperty("data")] public ProfileData Data { get; set; }
        [JsonProperty("error")] public object Error { get; set; }
    }
}
