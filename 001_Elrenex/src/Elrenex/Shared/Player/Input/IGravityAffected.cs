using UnityEngine;

namespace Elrenex.Shared.Player.Input
{
    /// <summary>
    /// Something whose gravity can be changed, such as a player behaviour in water or flight.
    /// </summary>
    public interface IGravityAffected
    {
        void SetGravity(Vector3 gravity);
    }
}
