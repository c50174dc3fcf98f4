// Stand-in for Fusion's NetworkLinkedList<T>: a list with a capacity; copies share the storage.
using System.Collections;
using System.Collections.Generic;

namespace Fusion
{
    public struct NetworkLinkedList<T> : IEnumerable<T>, INetworkStruct
    {
        private List<T> _items;
        private int _capacity;

        public NetworkLinkedList(int capacity)
        {
            _items = new List<T>(capacity);
            _capacity = capacity;
        }

        public int Count => _items?.Count ?? 0;
        public int Capacity => _capacity;

        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        public bool Add(T item)
        {
            if (_items.Count >= _capacity) return false;
            _items.Add(item);
            return true;
        }

        public bool Remove(T item) => _items != null && _items.Remove(item);

        public bool Contains(T item) => _items != null && _items.Contains(item);

        public int IndexOf(T item) => _items?.IndexOf(item) ?? -1;

        public void Clear() => _items?.Clear();

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)(_items ?? new List<T>())).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
