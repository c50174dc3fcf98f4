// Stand-in for Fusion.Photon.Realtime's PhotonAppSettings: the global settings holder, plain values.
namespace Fusion.Photon.Realtime
{
    public class PhotonAppSettings
    {
        private static PhotonAppSettings _global;

        public static PhotonAppSettings Global => _global ??= new PhotonAppSettings();

        public FusionAppSettings AppSettings = new FusionAppSettings();
    }
}
