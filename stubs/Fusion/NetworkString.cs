// Stand-in for Fusion's NetworkString<TSize>: a plain string value (capped at the size's length).
namespace Fusion
{
    public struct NetworkString<TSize> : System.IEquatable<NetworkString<TSize>>, INetworkStruct where TSize : unmanaged, IFixedStorage
    {
        private string _value;

        public NetworkString(string value)
        {
            _value = Cap(value);
        }

        public static int Capacity => new TSize().Length;

        public string Value
        {
            get => _value ?? string.Empty;
            set => _value = Cap(value);
        }

        public int Length => Value.Length;

        public void Set(string value) => _value = Cap(value);

        private static string Cap(string value)
        {
            int capacity = Capacity;
            return value != null && value.Length > capacity ? value.Substring(0, capacity) : value;
        }

        public static implicit operator NetworkString<TSize>(string value) => new NetworkString<TSize>(value);
        public static implicit operator string(NetworkString<TSize> value) => value.Value;

        public bool Equals(NetworkString<TSize> other) => Value == other.Value;
        public bool Equals(string other) => Value == (other ?? string.Empty);
        public override bool Equals(object obj) => obj is NetworkString<TSize> o ? Equals(o) : obj is string s && Equals(s);
        public override int GetHashCode() => Value.GetHashCode();
        public static bool operator ==(NetworkString<TSize> a, NetworkString<TSize> b) => a.Equals(b);
        public static bool operator !=(NetworkString<TSize> a, NetworkString<TSize> b) => !a.Equals(b);
        public override string ToString() => Value;
    }
}
