namespace Elrenex.Shared.Network.Player
{
    /// <summary>How far a VR hand's grip (GrabValue) and trigger (ActivateValue) are pressed, 0..1.</summary>
    public struct GrabInfo
    {
        public float GrabValue;
        public float ActivateValue;
    }
}
