using Newtonsoft.Json;

namespace Elrenex.Api.Id.Types
{
    /// <summary>Whether a password reset was started, with the message to show.</summary>
    public class ForgotPasswordResult
    {
        [JsonProperty("success")] public bool Success { get; set; }
        [JsonProperty("message")] public string Message { get; set; }
    }
}
