// Stand-in for Fusion's NetworkBehaviour: [Networked] properties are plain properties, RPCs are direct calls.
using System;

namespace Fusion
{
    public abstract class NetworkBehaviour : SimulationBehaviour
    {
        public NetworkBehaviourId Id;

        public bool HasStateAuthority => Object != null && Object.HasStateAuthority;
        public bool HasInputAuthority => Object != null && Object.HasInputAuthority;
        public bool IsProxy => Object != null && Object.IsProxy;
        public PlayerRef StateAuthority => Object != null ? Object.StateAuthority : PlayerRef.None;
        public PlayerRef InputAuthority => Object != null ? Object.InputAuthority : PlayerRef.None;

        public bool IsEditorWritable => true;

        public virtual void Spawned() { }

        public virtual void Despawned(NetworkRunner runner, bool hasState) { }

        public bool GetInput<T>(out T input) where T : struct, INetworkInput
        {
            input = default;
            return Runner != null && Object != null && Runner.TryGetInputForPlayer(Object.InputAuthority, out input);
        }

        /// <summary>
        /// The source is ignored here, so every detector compares the current networked state,
        /// unlike Fusion, where the snapshot sources read the interpolation snapshots.
        /// </summary>
        public ChangeDetector GetChangeDetector(ChangeDetector.Source source, bool copyInitial = true)
        {
            return new ChangeDetector(this, copyInitial);
        }

        protected virtual bool ReplicateTo(PlayerRef player) => true;

        /// <summary>
        /// Empty in this stub, unlike Fusion, where these switch replication of this behaviour to
        /// players on or off.
        /// </summary>
        public void ReplicateToAll(bool replicate) { }

        public void ReplicateTo(PlayerRef player, bool replicate) { }

        /// <summary>The id of a behaviour: its object's id and its index on that object.</summary>
        public static NetworkBehaviourId NetworkWrap(NetworkRunner runner, NetworkBehaviour behaviour)
        {
            if (behaviour == null || behaviour.Object == null) return NetworkBehaviourId.None;
            return new NetworkBehaviourId { Object = behaviour.Object.Id, Behaviour = System.Array.IndexOf(behaviour.Object.Behaviours, behaviour) };
        }

        /// <summary>No snapshots are kept: both ends are the current networked state, with alpha 1.</summary>
        public bool TryGetSnapshotsBuffers(out NetworkBehaviourBuffer from, out NetworkBehaviourBuffer to, out float alpha)
        {
            from = to = new NetworkBehaviourBuffer(NetworkedState.Read(this));
            alpha = 1f;
            return true;
        }
    }
}
