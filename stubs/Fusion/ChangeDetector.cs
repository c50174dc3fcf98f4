// Stand-in for Fusion's ChangeDetector: names the [Networked] properties whose values changed since the last call.
using System.Collections.Generic;

namespace Fusion
{
    public class ChangeDetector
    {
        /// <summary>
        /// Nothing in this stub reads the source, so changes always come from the current state,
        /// unlike Fusion, where it picks simulation state or a snapshot.
        /// </summary>
        public enum Source
        {
            SimulationState,
            SnapshotFrom,
            SnapshotTo
        }

        private Dictionary<string, object> _last;

        internal ChangeDetector(NetworkBehaviour behaviour, bool copyInitial)
        {
            _last = copyInitial ? NetworkedState.Read(behaviour) : new Dictionary<string, object>();
        }

        public IEnumerable<string> DetectChanges(NetworkBehaviour behaviour, bool copyChanges = true)
        {
            var current = NetworkedState.Read(behaviour);
            var changed = new List<string>();
            foreach (var pair in current)
            {
                if (!_last.TryGetValue(pair.Key, out var previous) || !NetworkedState.Same(previous, pair.Value))
                {
                    changed.Add(pair.Key);
                }
            }
            if (copyChanges) _last = current;
            return changed;
        }

        public IEnumerable<string> DetectChanges(NetworkBehaviour behaviour, out NetworkBehaviourBuffer previous, out NetworkBehaviourBuffer current, bool copyChanges = true)
        {
            previous = new NetworkBehaviourBuffer(_last);
            var changes = DetectChanges(behaviour, copyChanges);
            current = new NetworkBehaviourBuffer(NetworkedState.Read(behaviour));
            return changes;
        }
    }
}
