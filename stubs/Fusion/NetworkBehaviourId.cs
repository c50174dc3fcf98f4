// Stand-in for Fusion's NetworkBehaviourId: object id plus behaviour index.
namespace Fusion
{
    public struct NetworkBehaviourId : System.IEquatable<NetworkBehaviourId>, INetworkStruct
    {
        public NetworkId Object;
        public int Behaviour;

        public static NetworkBehaviourId None => default;

        public bool IsValid => Object.IsValid;

        public bool Equals(NetworkBehaviourId other) => Object == other.Object && Behaviour == other.Behaviour;
        public override bool Equals(object obj) => obj is NetworkBehaviourId other && Equals(other);
        public override int GetHashCode() => (int)Object.Raw * 397 ^ Behaviour;
        public static bool operator ==(NetworkBehaviourId a, NetworkBehaviourId b) => a.Equals(b);
        public static bool operator !=(NetworkBehaviourId a, NetworkBehaviourId b) => !a.Equals(b);
        public override string ToString() => $"[{Object.Raw}:{Behaviour}]";
    }
}
