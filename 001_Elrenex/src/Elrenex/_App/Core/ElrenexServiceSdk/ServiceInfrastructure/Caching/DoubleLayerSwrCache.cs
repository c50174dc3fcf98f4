/*
 * Reads go through GetWithSwrAsync or TryGet, which turn the key into a session-scoped key and
 * look in L1 and then the persistent layer. Every fetched result passes through
 * FetchAndStoreAsync, which decides whether it may be kept. One lock guards the L1 map, its
 * recency list, the mutation table, the clock and the session id, while the persistent layer is
 * called outside it under its own lock. Fetches and RegisterMutation both take the next tick of
 * one shared clock, so comparing ticks tells which came first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Elrenex._App.Core.ElrenexServiceSdk.ServiceInfrastructure.Caching
{
    /// <summary>
    /// Stale-while-revalidate cache in two layers: an in-memory L1 (bounded, least recently used
    /// entry dropped first) over a <see cref="PersistentL2Cache"/>. A fresh entry is returned as it
    /// is; a stale one (or one found only in L2) is returned at once and fetched again in the
    /// background, and the caller's onRevalidated gets the new value. Keys are scoped by the
    /// signed-in user (SetUserSession). A fetch that started before RegisterMutation for a prefix of
    /// its key, or under a session token that was cancelled since, does not store its result.
    /// </summary>
    public class DoubleLayerSwrCache : IDisposable
    {
        /// <summary>
        /// Value is held as object and type-checked on read. FreshUntil is UTC, and
        /// DateTime.MinValue makes an entry always stale.
        /// </summary>
        private class Entry
        {
            public object Value;
            public DateTime FreshUntil;
        }

        private readonly int _l1Capacity;
        private readonly TimeSpan _defaultFreshFor;
        private readonly PersistentL2Cache _l2;
        private readonly Func<CancellationToken> _getSessionToken;
        private readonly object _lock = new object();
        /// <summary>
        /// Maps each scoped key to its node in _lru, which is ordered most recently used first, so
        /// a hit can be moved to the front without searching the list.
        /// </summary>
        private readonly Dictionary<string, LinkedListNode<KeyValuePair<string, Entry>>> _l1 = new Dictionary<string, LinkedListNode<KeyValuePair<string, Entry>>>();
        private readonly LinkedList<KeyValuePair<string, Entry>> _lru = new LinkedList<KeyValuePair<string, Entry>>();
        /// <summary>
        /// Maps an unscoped key prefix to the clock tick of its latest RegisterMutation; entries
        /// are removed only by Clear.
        /// </summary>
        private readonly Dictionary<string, long> _mutations = new Dictionary<string, long>();
        private long _clock;
        private string _userSession = "";
        private bool _disposed;

        public DoubleLayerSwrCache(int l1Capacity, TimeSpan defaultFreshFor, PersistentL2Cache l2, bool exposeL1CountForTests, Func<CancellationToken> getSessionToken)
        {
            // At least 1, so the eviction loop always keeps the entry just stored.
            _l1Capacity = Math.Max(1, l1Capacity);
            _defaultFreshFor = defaultFreshFor;
            _l2 = l2;
            _getSessionToken = getSessionToken;
        }

        /// <summary>
        /// Example: session "u7" and key "friends" give "u7::friends". After a session change, the
        /// older entries stay but are no longer reached.
        /// </summary>
        private string Scoped(string key) => $"{_userSession}::{key}";

        public void SetUserSession(string userId)
        {
            lock (_lock) _userSession = userId ?? "";
        }

        /// <summary>
        /// Returns a fresh or stale value and never starts a fetch.
        /// </summary>
        public bool TryGet<T>(string key, out T value)
        {
            value = default;
            if (key == null) return false;
            if (TryGetEntry(Scoped(key), out value, out _)) return true;
            return false;
        }

        private bool TryGetEntry<T>(string scopedKey, out T value, out bool fresh)
        {
            value = default;
            fresh = false;
            lock (_lock)
            {
                // A value of another type under this key counts as an L1 miss and falls through to
                // the persistent layer.
                if (_l1.TryGetValue(scopedKey, out var node) && node.Value.Value.Value is T typed)
                {
                    _lru.Remove(node);
                    _lru.AddFirst(node);
                    value = typed;
                    fresh = DateTime.UtcNow < node.Value.Value.FreshUntil;
                    return true;
                }
            }
            T fromL2 = default;
            // Read outside _lock. A hit is copied into L1 as most recent, which may evict another
            // entry.
            if (_l2 != null && _l2.TryGetDynamic(scopedKey, ref fromL2))
            {
                // An entry found only on disk is served but counted as stale, so it is fetched again.
                StoreL1(scopedKey, fromL2, DateTime.MinValue);
                value = fromL2;
                return true;
            }
            return false;
        }

        private void StoreL1(string scopedKey, object value, DateTime freshUntil)
        {
            lock (_lock)
            {
                if (_l1.TryGetValue(scopedKey, out var old))
                {
                    _lru.Remove(old);
                    _l1.Remove(scopedKey);
                }
                var node = _lru.AddFirst(new KeyValuePair<string, Entry>(scopedKey, new Entry { Value = value, FreshUntil = freshUntil }));
                _l1[scopedKey] = node;
                // Example with capacity 2: store A, store B, read A, store C. The list is then C,
                // A, B, so B is dropped.
                while (_l1.Count > _l1Capacity)
                {
                    var last = _lru.Last;
                    _lru.RemoveLast();
                    _l1.Remove(last.Value.Key);
                }
            }
        }

        public async Task<T> GetWithSwrAsync<T>(
            string key,
            Func<CancellationToken, Task<T>> fetch,
            bool forceRefresh = false,
            CancellationToken cancellationToken = default,
            Action<T> onRevalidated = null,
            TimeSpan? freshForOverride = null,
            Func<T, bool> isCacheable = null)
        {
            cancellationToken.ThrowIfCancellationRequested();
            string scopedKey;
            lock (_lock) scopedKey = Scoped(key);

            if (!forceRefresh && TryGetEntry(scopedKey, out T cached, out bool fresh))
            {
                if (!fresh)
                {
                    // Not awaited and given none of the caller's cancellation; its failures are
                    // logged, not thrown.
                    _ = RevalidateAsync(key, scopedKey, fetch, onRevalidated, freshForOverride, isCacheable);
                }
                return cached;
            }

            var result = await FetchAndStoreAsync(key, scopedKey, fetch, freshForOverride, isCacheable, cancellationToken);
            // Throws if the caller cancelled during the fetch, even when the result was already
            // stored.
            cancellationToken.ThrowIfCancellationRequested();
            return result;
        }

        private async Task RevalidateAsync<T>(string key, string scopedKey, Func<CancellationToken, Task<T>> fetch,
            Action<T> onRevalidated, TimeSpan? freshForOverride, Func<T, bool> isCacheable)
        {
            try
            {
                var fresh = await FetchAndStoreAsync(key, scopedKey, fetch, freshForOverride, isCacheable, CancellationToken.None);
                // Runs even when the value was not stored, but not once the session has ended.
                if (fresh != null && !SessionToken().IsCancellationRequested)
                {
                    onRevalidated?.Invoke(fresh);
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogWarning($"[DoubleLayerSwrCache] Background refresh of {key} failed: {ex.Message}");
            }
        }

        private CancellationToken SessionToken()
        {
            try
            {
                return _getSessionToken?.Invoke() ?? CancellationToken.None;
            }
            catch (ObjectDisposedException)
            {
                // A disposed source counts as an ended session, so nothing fetched under it is
                // stored.
                return new CancellationToken(true);
            }
        }

        private async Task<T> FetchAndStoreAsync<T>(string key, string scopedKey, Func<CancellationToken, Task<T>> fetch,
            TimeSpan? freshForOverride, Func<T, bool> isCacheable, CancellationToken cancellationToken)
        {
            var sessionToken = SessionToken();
            long startedAt;
            // The tick is taken before awaiting. Example: the fetch gets tick 5 and
            // RegisterMutation("profile/") gets 6, so the result for "profile/42" is returned but
            // not stored. A fetch starting afterwards gets 7 and is stored.
            lock (_lock) startedAt = ++_clock;

            T result;
            using (var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, sessionToken))
            {
                result = await fetch(linked.Token);
            }

            if (result == null || sessionToken.IsCancellationRequested || _disposed) return result;
            if (isCacheable != null && !isCacheable(result)) return result;
            lock (_lock)
            {
                // A write registered after this fetch started makes its result stale on arrival.
                if (_mutations.Any(m => m.Value > startedAt && key.StartsWith(m.Key, StringComparison.Ordinal))) return result;
                // A session change during the fetch leaves the result uncached, so it never lands
                // under the new user.
                if (scopedKey != Scoped(key)) return result;
            }
            // The persistent layer keeps no expiry, so a value read back from it is served as
            // stale.
            StoreL1(scopedKey, result, DateTime.UtcNow + (freshForOverride ?? _defaultFreshFor));
            _l2?.SetDynamic(scopedKey, result);
            return result;
        }

        /// <summary>Marks every key starting with the prefix as changed from now on.</summary>
        public void RegisterMutation(string keyPrefix)
        {
            if (keyPrefix == null) return;
            lock (_lock) _mutations[keyPrefix] = ++_clock;
        }

        public void Invalidate(string key)
        {
            if (key == null) return;
            string scopedKey;
            lock (_lock)
            {
                scopedKey = Scoped(key);
                if (_l1.TryGetValue(scopedKey, out var node))
                {
                    _lru.Remove(node);
                    _l1.Remove(scopedKey);
                }
            }
            _l2?.Remove(scopedKey);
        }

        public void InvalidatePrefix(string keyPrefix)
        {
            if (keyPrefix == null) return;
            string scopedPrefix;
            lock (_lock)
            {
                scopedPrefix = Scoped(keyPrefix);
                // Keys are copied before removal because the dictionary cannot change while it is
                // enumerated. Only the current session's keys match the scoped prefix.
                foreach (var scopedKey in _l1.Keys.Where(k => k.StartsWith(scopedPrefix, StringComparison.Ordinal)).ToList())
                {
                    _lru.Remove(_l1[scopedKey]);
                    _l1.Remove(scopedKey);
                }
            }
            _l2?.RemovePrefix(scopedPrefix);
        }

        /// <summary>
        /// Leaves the persistent layer alone, so later reads can still come from it as stale.
        /// </summary>
        public void Clear()
        {
            lock (_lock)
            {
                _l1.Clear();
                _lru.Clear();
                _mutations.Clear();
            }
        }

        public void Dispose()
        {
            // Set before Clear so that fetches still in flight skip storing.
            _disposed = true;
            Clear();
        }
    }
}
