// Stand-in for Unity.Entities' SystemHandle: names one system of a World.
namespace Unity.Entities
{
    public struct SystemHandle : System.IEquatable<SystemHandle>
    {
        /// <summary>
        /// Unlike Unity's unmanaged id handle, this holds the system object itself.
        /// </summary>
        internal ComponentSystemBase m_System;

        internal SystemHandle(ComponentSystemBase system) { m_System = system; }

        public static SystemHandle Null => default;
        public bool Equals(SystemHandle other) => m_System == other.m_System;
        public override bool Equals(object obj) => obj is SystemHandle h && Equals(h);
        public override int GetHashCode() => m_System?.GetHashCode() ?? 0;
        public static bool operator ==(SystemHandle a, SystemHandle b) => a.Equals(b);
        public static bool operator !=(SystemHandle a, SystemHandle b) => !a.Equals(b);
    }
}
