// Stand-in for Fusion's NetworkDictionary<K,V>: a dictionary with a capacity; copies share the storage.
using System.Collections;
using System.Collections.Generic;

namespace Fusion
{
    public struct NetworkDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>, INetworkStruct
    {
        private Dictionary<TKey, TValue> _items;
        private int _capacity;

        public NetworkDictionary(int capacity)
        {
            _items = new Dictionary<TKey, TValue>(capacity);
            _capacity = capacity;
        }

        public int Count => _items?.Count ?? 0;

        public TValue this[TKey key]
        {
            get => _items[key];
            set => Set(key, value);
        }

        public TValue Set(TKey key, TValue value)
        {
            if (!_items.ContainsKey(key) && _items.Count >= _capacity) throw new System.InvalidOperationException("NetworkDictionary is full");
            return _items[key] = value;
        }

        public bool Add(TKey key, TValue value)
        {
            if (_items.ContainsKey(key) || _items.Count >= _capacity) return false;
            _items.Add(key, value);
            return true;
        }

        public TValue Get(TKey key) => _items[key];
        public bool TryGet(TKey key, out TValue value) => _items.TryGetValue(key, out value);
        public bool ContainsKey(TKey key) => _items != null && _items.ContainsKey(key);
        public bool Remove(TKey key) => _items != null && _items.Remove(key);
        public void Clear() => _items?.Clear();

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => ((IEnumerable<KeyValuePair<TKey, TValue>>)(_items ?? new Dictionary<TKey, TValue>())).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
