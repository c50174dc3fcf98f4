// Stand-in for Fusion's NetworkString<TSize>: a string stored inline (length plus TSize's characters, as Fusion lays it out), so it fits explicit-layout structs.
using System.Runtime.CompilerServices;
using System.Text;

namespace Fusion
{
    public unsafe struct NetworkString<TSize> : System.IEquatable<NetworkString<TSize>>, INetworkStruct where TSize : unmanaged, IFixedStorage
    {
        private int _length;
        private TSize _data;

        public NetworkString(string value)
        {
            _length = 0;
            _data = default;
            Set(value);
        }

        public static int Capacity => Unsafe.SizeOf<TSize>() / sizeof(int);

        public string Value
        {
            get
            {
                var builder = new StringBuilder(_length);
                fixed (TSize* storage = &_data)
                {
                    int* chars = (int*)storage;
                    for (int i = 0; i < _length; i++) builder.Append((char)chars[i]);
                }
                return builder.ToString();
            }
            set => Set(value);
        }

        public int Length => _length;

        /// <summary>Stores the value, cut to the capacity.</summary>
        public void Set(string value)
        {
            value ??= string.Empty;
            int length = System.Math.Min(value.Length, Capacity);
            fixed (TSize* storage = &_data)
            {
                int* chars = (int*)storage;
                for (int i = 0; i < length; i++) chars[i] = value[i];
            }
            _length = length;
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
