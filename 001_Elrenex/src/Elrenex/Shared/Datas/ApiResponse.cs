using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrenex.Shared.Datas
{
    /// <summary>
    /// The envelope every service reply comes in: status ("success" or "error"), status_code, data, error.
    /// </summary>
    public class ApiResponse<T>
    {
        [JsonProperty("status")] public string Status { get; set; }
        [JsonProperty("status_code")] public int StatusCode { get; set; }
        [JsonProperty("data")] public T Data { get; set; }
        [JsonProperty("error")] public object Error { get; set; }
        [JsonProperty("message")] public string Message { get; set; }

        [JsonIgnore] public bool IsSuccess => string.Equals(Status, "success", StringComparison.OrdinalIgnoreCase);
    }
}
