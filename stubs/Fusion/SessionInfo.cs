// Stand-in for Fusion's SessionInfo: the in-process session's name, region and players.
using System.Collections.Generic;

namespace Fusion
{
    public class SessionInfo
    {
        public string Name;
        public string Region;
        public int MaxPlayers;
        public int PlayerCount;
        public bool IsVisible = true;
        public bool IsOpen = true;
        public Dictionary<string, SessionProperty> Properties = new Dictionary<string, SessionProperty>();

        public bool IsValid => !string.IsNullOrEmpty(Name);
    }
}
