// Stand-in for Fusion's NetworkBehaviourBuffer: the [Networked] values of a behaviour at one moment.
using System.Collections.Generic;

namespace Fusion
{
    public struct NetworkBehaviourBuffer
    {
        private readonly Dictionary<string, object> _values;

        internal NetworkBehaviourBuffer(Dictionary<string, object> values) => _values = values;

        public bool Valid => _values != null;

        /// <summary>The value a [Networked] property of the behaviour had, by its name.</summary>
        public T ReinterpretState<T>(string name) => _values != null && _values.TryGetValue(name, out var value) && value is T typed ? typed : default;
    }
}
