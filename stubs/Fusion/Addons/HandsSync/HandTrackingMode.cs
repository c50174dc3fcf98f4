// Stand-in for Fusion HandsSync addon's HandTrackingMode: what drives a hand.
namespace Fusion.Addons.HandsSync
{
    public enum HandTrackingMode
    {
        NotTracked,
        ControllerTracking,
        FingerTracking,
        PhysicsDriven
    }
}
