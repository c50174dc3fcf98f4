/*
 * A dictionary finds each entry's node in a linked list that runs from the newest or most recently
 * read entry at the front to the next eviction victim at the back. Every public method takes one
 * lock, so the map and the list change together. Expired entries are removed only when they are
 * read, replaced or evicted, so until then they count toward capacity.
 */
using System;
using System.Collections.Generic;

namespace Elrenex.Service.Infrastructure.Caching
{
    /// <summary>
    /// Bounded in-memory cache whose entries expire after a time to live (the default one, or the
    /// one given to Set). When full it drops the least recently used (Lru) or the oldest (Fifo) entry.
    /// </summary>
    public class TtlEntityCache : IDisposable
    {
        private class Entry
        {
            public string Key;
            public object Value;
            public DateTime ExpiresAt;
        }

        private readonly int _capacity;
        private readonly TimeSpan _defaultTtl;
        private readonly EvictionStrategy _strategy;
        private readonly object _lock = new object();
        /// <summary>
        /// Always holds the same keys as _order; every change updates both under the lock.
        /// </summary>
        private readonly Dictionary<string, LinkedListNode<Entry>> _map = new Dictionary<string, LinkedListNode<Entry>>();
        private readonly LinkedList<Entry> _order = new LinkedList<Entry>();

        public TtlEntityCache(int capacity, TimeSpan defaultTtl, EvictionStrategy strategy)
        {
            // Capacities below 1 become 1, so 0 or -5 keeps a single entry.
            _capacity = Math.Max(1, capacity);
            _defaultTtl = defaultTtl;
            _strategy = strategy;
        }

        public bool TryGet<T>(string key, out T value)
        {
            value = default;
            if (key == null) return false;
            lock (_lock)
            {
                if (!_map.TryGetValue(key, out var node)) return false;
                // An entry counts as expired from ExpiresAt onward. An expired hit is removed at
                // once and reported as a miss.
                if (DateTime.UtcNow >= node.Value.ExpiresAt)
                {
                    _order.Remove(node);
                    _map.Remove(key);
                    return false;
                }
                // A value of another type is a miss but stays cached. A stored null is also a
                // miss, because null never matches the pattern.
                if (!(node.Value.Value is T typed)) return false;
                // Only Lru moves a hit to the front; under Fifo, reads never change the eviction
                // order.
                if (_strategy == EvictionStrategy.Lru)
                {
                    _order.Remove(node);
                    _order.AddFirst(node);
                }
                value = typed;
                return true;
            }
        }

        public void Set(string key, object value, TimeSpan? ttl = null)
        {
            if (key == null) return;
            lock (_lock)
            {
                if (_map.TryGetValue(key, out var old))
                {
                    _order.Remove(old);
                    _map.Remove(key);
                }
                // A replaced key gets a fresh TTL and moves to the front under both strategies.
                var node = _order.AddFirst(new Entry { Key = key, Value = value, ExpiresAt = DateTime.UtcNow + (ttl ?? _defaultTtl) });
                _map[key] = node;
                // Evicts from the back. With capacity 2, Set A, B, C drops A; under Lru, reading A
                // before Set C drops B instead.
                while (_map.Count > _capacity)
                {
                    var last = _order.Last;
                    _order.RemoveLast();
                    _map.Remove(last.Value.Key);
                }
            }
        }

        public void Remove(string key)
        {
            lock (_lock)
            {
                if (key != null && _map.TryGetValue(key, out var node))
                {
                    _order.Remove(node);
                    _map.Remove(key);
                }
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                _map.Clear();
                _order.Clear();
            }
        }

        public void Dispose()
        {
            Clear();
        }
    }
}
