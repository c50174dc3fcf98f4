// Stand-in for Fusion's StartGameArgs: what a session is started with.
using System.Collections.Generic;
using Fusion.Photon.Realtime;
using Fusion.Sockets;

namespace Fusion
{
    public class StartGameArgs
    {
        public GameMode GameMode;
        public string SessionName;
        public NetworkSceneInfo? Scene;
        public INetworkSceneManager SceneManager;
        public int? PlayerCount;
        public NetAddress? Address;
        public NetAddress? CustomPublicAddress;
        public bool DisableNATPunchthrough;
        public FusionAppSettings CustomPhotonAppSettings;
        public string CustomLobbyName;
        public Dictionary<string, SessionProperty> SessionProperties;
        public bool? IsOpen;
        public bool? IsVisible;
        public byte[] ConnectionToken;
        public System.Action<NetworkRunner> OnGameStarted;
    }
}
