using Newtonsoft.Json;

namespace Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.Scripts
{
    /// <summary>
    /// The arguments of a bot status report: STARTING or READY, and the bot account's email.
    /// </summary>
    public class Args
    {
        [JsonProperty("status")]
        public string status;

        [JsonProperty("email")]
        public string email;
    }
}
