/*
 * Holds a player's networked rig: its two hands and, for the player with input authority, the
 * local HardwareRig found in the scene at spawn. Both authority checks return false while no
 * network object exists.
 */
using Fusion;
using Elrenex.Core.Log;
using UnityEngine;

namespace Elrenex.Shared.Network.Player
{
    [DefaultExecutionOrder(NetworkRig.EXECUTION_ORDER)]
    public class NetworkRig : NetworkBehaviour
    {
        public const int EXECUTION_ORDER = 100;
        
        public HardwareRig hardwareRig;
        public NetworkHand leftHand;
        public NetworkHand rightHand;

        public virtual bool IsLocalNetworkRig => Object && Object.HasInputAuthority;
        public virtual bool IsStateNetworkRig => Object && Object.HasStateAuthority;

        public override void Spawned()
        {
            base.Spawned();

            // Other peers skip the search and keep whatever hardwareRig was assigned.
            if (HasInputAuthority)
            {
                hardwareRig = FindObjectOfType<HardwareRig>();
                if (hardwareRig == null)
                {
                    LogHelper.LogError($"Missing {nameof(HardwareRig)} in the scene");
                }
            }
        }
    }
}
