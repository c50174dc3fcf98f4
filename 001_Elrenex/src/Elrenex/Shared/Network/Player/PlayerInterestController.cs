/*
 * On the server or the state authority, this rebuilds the area of interest of this object's input
 * authority player around its current position with a radius of _playerAOIRadius. The update is
 * skipped during resimulation and on ticks that are not a multiple of _aoiUpdateTickInterval.
 */
using Fusion;
using UnityEngine;

namespace Elrenex.Shared.Network.Player
{
    public class PlayerInterestController : NetworkBehaviour, IInterestEnter, IInterestExit
    {
        public override void FixedUpdateNetwork()
        {
            if (Runner.IsServer || Object.HasStateAuthority)
            {
                if (ShouldSkipAoiUpdate()) return;

                Runner.ClearPlayerAreaOfInterest(Object.InputAuthority);
                Runner.AddPlayerAreaOfInterest(Object.InputAuthority, transform.position, _playerAOIRadius);
            }
        }

        private bool ShouldSkipAoiUpdate()
        {
            // With an interval of 4, updates run on ticks 4, 8, 12 and so on. An interval of 1 or
            // less updates on every tick.
            return Runner.IsResimulation ||
                   (_aoiUpdateTickInterval > 1 && Runner.Tick % _aoiUpdateTickInterval != 0);
        }

        public override void Spawned()
        {
            bool isServer = Runner.IsServer;
        }

        public void InterestEnter(PlayerRef player)
        {
            bool isLocalPlayer = Runner.LocalPlayer == player;
        }

        public void InterestExit(PlayerRef player)
        {
            bool isLocalPlayer = Runner.LocalPlayer == player;
        }
        private int _worldGridSize = 64;
        private int _playerAOIRadius = 200;
        private int _aoiUpdateTickInterval = 4; 
    }
}
