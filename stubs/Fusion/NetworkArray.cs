// Stand-in for Fusion's NetworkArray<T>: a fixed-length array; copies share the storage, as Fusion's buffer views do.
using System.Collections;
using System.Collections.Generic;

namespace Fusion
{
    public struct NetworkArray<T> : IEnumerable<T>, INetworkStruct
    {
        private T[] _items;

        public NetworkArray(int length) => _items = new T[length];

        /// <summary>Holds the given items (also how JSON arrays are read into it).</summary>
        public NetworkArray(IEnumerable<T> items) => _items = new List<T>(items).ToArray();

        public int Length => _items?.Length ?? 0;

        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        public T Get(int index) => _items[index];

        public T Set(int index, T value) => _items[index] = value;

        public T[] ToArray() => _items == null ? new T[0] : (T[])_items.Clone();

        public void CopyFrom(IList<T> source, int sourceOffset, int sourceCount)
        {
            for (int i = 0; i < sourceCount; i++) _items[i] = source[sourceOffset + i];
        }

        public void CopyTo(IList<T> target, int targetOffset = 0)
        {
            for (int i = 0; i < Length; i++) target[targetOffset + i] = _items[i];
        }

        public void Clear()
        {
            if (_items != null) System.Array.Clear(_items, 0, _items.Length);
        }

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)(_items ?? new T[0])).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
