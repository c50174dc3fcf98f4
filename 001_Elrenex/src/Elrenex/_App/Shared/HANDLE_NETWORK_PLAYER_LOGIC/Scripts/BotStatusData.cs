using Newtonsoft.Json;

namespace Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.Scripts
{
    /// <summary>
    /// Status report a bot sends to its controller: the "INFO" id and the bot's state.
    /// </summary>
    public class BotStatusData
    {
        [JsonProperty("id")]
        public string id;

        [JsonProperty("args")]
        public Args args;
    }
}
