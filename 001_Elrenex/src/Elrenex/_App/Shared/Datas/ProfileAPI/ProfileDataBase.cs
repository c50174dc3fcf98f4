using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrenex._App.Shared.Datas.ProfileAPI
{
    /// <summary>
    /// The fields a user fills in to create a profile (POST /profile).
    /// </summary>
    public class ProfileDataBase
    {
        [JsonProperty("nick_name")] public string NickName { get; set; }
        [JsonProperty("gender")] public string Gender { get; set; }
        [JsonProperty("nation")] public string Nation { get; set; }
        [JsonProperty("birthday")] public string Birthday { get; set; }
    }
}
