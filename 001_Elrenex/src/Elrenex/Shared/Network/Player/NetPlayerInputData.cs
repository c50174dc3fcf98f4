using Fusion;

namespace Elrenex.Shared.Network.Player
{
    /// <summary>The locomotion flags of a desktop player's input that its animation controller reads.</summary>
    public struct NetPlayerInputData : INetworkInput
    {
        public bool IsJumping;
        public bool IsFlying;
    }
}
