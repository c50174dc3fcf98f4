// Stand-in for Fusion's NetworkObject: identity and authority of an object spawned by the in-process runner.
using UnityEngine;

namespace Fusion
{
    public class NetworkObject : MonoBehaviour
    {
        public NetworkId Id;
        public NetworkRunner Runner;
        public PlayerRef InputAuthority = PlayerRef.None;
        public PlayerRef StateAuthority = PlayerRef.None;
        internal NetworkBehaviour[] Behaviours = new NetworkBehaviour[0];

        public bool IsValid => Runner != null && Id.IsValid;

        public bool HasStateAuthority => Runner != null && (Runner.IsServer ? true : StateAuthority == Runner.LocalPlayer);

        public bool HasInputAuthority => Runner != null && InputAuthority != PlayerRef.None && InputAuthority == Runner.LocalPlayer;

        public bool IsProxy => !HasStateAuthority && !HasInputAuthority;

        /// <summary>
        /// Any caller may assign input authority here, while in Fusion only the state authority
        /// can.
        /// </summary>
        public void AssignInputAuthority(PlayerRef player) => InputAuthority = player;

        public void RemoveInputAuthority() => InputAuthority = PlayerRef.None;

        public void SetPlayerAlwaysInterested(PlayerRef player, bool alwaysInterested)
        {
            if (Runner != null) Runner.SetPlayerAlwaysInterested(player, this, alwaysInterested);
        }
    }
}
