// Stand-in for Fusion's SceneRef: a build index of a scene (or none).
namespace Fusion
{
    public struct SceneRef : System.IEquatable<SceneRef>
    {
        /// <summary>
        /// Holds only build indices; Fusion's SceneRef can also refer to a scene by its path.
        /// </summary>
        private int _raw;

        public static SceneRef None => default;

        public bool IsValid => _raw > 0;

        public int AsIndex => _raw - 1;

        public static SceneRef FromIndex(int index) => new SceneRef { _raw = index + 1 };

        public bool Equals(SceneRef other) => _raw == other._raw;
        public override bool Equals(object obj) => obj is SceneRef other && Equals(other);
        public override int GetHashCode() => _raw;
        public static bool operator ==(SceneRef a, SceneRef b) => a._raw == b._raw;
        public static bool operator !=(SceneRef a, SceneRef b) => a._raw != b._raw;
        public override string ToString() => IsValid ? $"[Scene:{AsIndex}]" : "[Scene:None]";
    }
}
