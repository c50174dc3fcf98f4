using UnityEngine;

namespace Elrenex.Shared.Network.Player
{
    public partial class PlayerFallReset
    {
        /// <summary>The last grounded position far enough from the one before; a fall or stuck player is reset here.</summary>
        private Vector3 _lastSafePosition;
    }
}
