// Stand-in for Fusion's NetworkBool: a plain bool value.
namespace Fusion
{
    public struct NetworkBool : System.IEquatable<NetworkBool>, INetworkStruct
    {
        /// <summary>
        /// Kept as a plain bool here; Fusion's NetworkBool stores an int so that it fills one
        /// network word.
        /// </summary>
        private bool _value;

        public NetworkBool(bool value) => _value = value;

        public static implicit operator bool(NetworkBool value) => value._value;
        public static implicit operator NetworkBool(bool value) => new NetworkBool(value);

        public bool Equals(NetworkBool other) => _value == other._value;
        public override bool Equals(object obj) => obj is NetworkBool o ? Equals(o) : obj is bool b && b == _value;
        public override int GetHashCode() => _value.GetHashCode();
        public override string ToString() => _value.ToString();
    }
}
