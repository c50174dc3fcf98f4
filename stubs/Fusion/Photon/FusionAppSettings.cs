// Stand-in for Fusion.Photon.Realtime's FusionAppSettings: plain connection settings, never used to connect.
namespace Fusion.Photon.Realtime
{
    public class FusionAppSettings
    {
        public string AppIdFusion;
        public string AppVersion;
        public bool UseNameServer = true;
        public string FixedRegion;
        public string Server;
        public int Port;

        public FusionAppSettings GetCopy() => (FusionAppSettings)MemberwiseClone();
    }
}
