using UnityEngine;

namespace Elrenex.Shared.Network.Player.PlayerController
{
    public partial class CustomGravityProcessor
    {
        /// <summary>Gravity while flying, swimming or not yet initialized, and otherwise.</summary>
        private Vector3 _customGravity;
        private Vector3 defaultGravity;
    }
}
