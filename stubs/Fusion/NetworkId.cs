// Stand-in for Fusion's NetworkId: the number the in-process runner gives a spawned object.
namespace Fusion
{
    public struct NetworkId : System.IEquatable<NetworkId>
    {
        public uint Raw;

        public bool IsValid => Raw != 0;

        public bool Equals(NetworkId other) => Raw == other.Raw;
        public override bool Equals(object obj) => obj is NetworkId other && Equals(other);
        public override int GetHashCode() => (int)Raw;
        public static bool operator ==(NetworkId a, NetworkId b) => a.Raw == b.Raw;
        public static bool operator !=(NetworkId a, NetworkId b) => a.Raw != b.Raw;
        public override string ToString() => $"[Id:{Raw}]";
    }
}
