using UnityEngine;

namespace Elrenex.Shared.Network.Player
{
    public partial class PlayerRootTransformSetter
    {
        /// <summary>Where the player was spawned; it is held there until the downloads finish.</summary>
        private Vector3 _spawnedPositon;
    }
}
