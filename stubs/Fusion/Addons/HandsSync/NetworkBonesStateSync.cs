// Stand-in for Fusion HandsSync addon's NetworkBonesStateSync: the networked hand-bone state component (plain).
namespace Fusion.Addons.HandsSync
{
    public class NetworkBonesStateSync : NetworkBehaviour
    {
        public HandTrackingMode CurrentHandTrackingMode { get; set; }
    }
}
