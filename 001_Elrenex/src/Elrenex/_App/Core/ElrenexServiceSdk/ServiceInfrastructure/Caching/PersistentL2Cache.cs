/*
 * Keeps a string-to-JSON map in memory, loaded from disk the first time any method touches Entries
 * and written back whole only by Shutdown, so changes persist only when Shutdown runs. Each value
 * is itself serialized to a JSON string, so the file is a JSON object of strings. One lock guards
 * the map and every file access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Elrenex._App.Core.ElrenexServiceSdk.ServiceInfrastructure.Caching
{
    /// <summary>
    /// Second cache layer: entries kept as JSON in one file per cache name under the given folder,
    /// read on first use and written back on Shutdown.
    /// </summary>
    public class PersistentL2Cache
    {
        private readonly string _filePath;
        private readonly object _lock = new object();
        private Dictionary<string, string> _entries;

        public PersistentL2Cache(string name, string directory)
        {
            // Example: name "profile" and directory "/data" give
            // "/data/ServiceCache/profile.json". A null directory means the current directory.
            _filePath = Path.Combine(directory ?? ".", "ServiceCache", name + ".json");
        }

        /// <summary>
        /// Not locked itself; every caller already holds _lock when it touches it.
        /// </summary>
        private Dictionary<string, string> Entries
        {
            get
            {
                if (_entries != null) return _entries;
                _entries = new Dictionary<string, string>();
                try
                {
                    if (File.Exists(_filePath))
                        _entries = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(_filePath)) ?? _entries;
                }
                catch (Exception)
                {
                    // A damaged cache file is treated as empty.
                }
                return _entries;
            }
        }

        public bool TryGetDynamic<T>(string key, ref T value)
        {
            lock (_lock)
            {
                if (key == null || !Entries.TryGetValue(key, out var json)) return false;
                try
                {
                    // On a parse failure, value keeps what the caller passed in. A JSON null gives
                    // false.
                    value = JsonConvert.DeserializeObject<T>(json);
                    return value != null;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public void SetDynamic(string key, object value)
        {
            if (key == null) return;
            lock (_lock)
            {
                // Changes stay in memory until Shutdown. A null value removes the key.
                if (value == null) Entries.Remove(key);
                else Entries[key] = JsonConvert.SerializeObject(value);
            }
        }

        public void Remove(string key)
        {
            lock (_lock) Entries.Remove(key);
        }

        public void RemovePrefix(string prefix)
        {
            lock (_lock)
            {
                // Keys are copied first, since the dictionary cannot change while it is
                // enumerated.
                var keys = new List<string>(Entries.Keys);
                foreach (var key in keys)
                    if (key.StartsWith(prefix, StringComparison.Ordinal)) Entries.Remove(key);
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                // Unlike Shutdown, this touches the disk at once: memory is reset and the file is
                // deleted, with failures ignored.
                _entries = new Dictionary<string, string>();
                try
                {
                    if (File.Exists(_filePath)) File.Delete(_filePath);
                }
                catch (Exception)
                {
                }
            }
        }

        public void Shutdown()
        {
            lock (_lock)
            {
                // If nothing was ever loaded, the file is left untouched rather than overwritten
                // with an empty map.
                if (_entries == null) return;
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
                    File.WriteAllText(_filePath, JsonConvert.SerializeObject(_entries));
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
