/*
 * Overrides SetGravity only to pass the vector straight to PlayerBehaviour's implementation.
 */
using Fusion;
using UnityEngine;

namespace Elrenex.Shared.Network.Player.PlayerController
{
    public class FlyController : PlayerBehaviour
    {
        public override void SetGravity(Vector3 gravity)
        {
            base.SetGravity(gravity);
        }
    }
}
