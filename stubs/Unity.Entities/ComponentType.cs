// Stand-in for Unity.Entities' ComponentType: a component's managed Type plus its access mode.
using System;

namespace Unity.Entities
{
    public struct ComponentType : IEquatable<ComponentType>
    {
        public enum AccessMode
        {
            ReadWrite,
            ReadOnly,
            Exclude
        }

        public Type ManagedType;
        public AccessMode AccessModeType;

        public ComponentType(Type type, AccessMode accessMode = AccessMode.ReadWrite)
        {
            ManagedType = type;
            AccessModeType = accessMode;
        }

        public static ComponentType ReadOnly<T>() => new ComponentType(typeof(T), AccessMode.ReadOnly);
        public static ComponentType ReadOnly(Type type) => new ComponentType(type, AccessMode.ReadOnly);
        public static ComponentType ReadWrite<T>() => new ComponentType(typeof(T), AccessMode.ReadWrite);
        public static ComponentType ReadWrite(Type type) => new ComponentType(type, AccessMode.ReadWrite);
        public static ComponentType Exclude<T>() => new ComponentType(typeof(T), AccessMode.Exclude);
        public static ComponentType Exclude(Type type) => new ComponentType(type, AccessMode.Exclude);

        public Type GetManagedType() => ManagedType;

        public static implicit operator ComponentType(Type type) => new ComponentType(type);

        /// <summary>
        /// Equality and the hash here use only the managed type, so ReadOnly, ReadWrite and Exclude
        /// forms of one type compare equal; Unity's ComponentType also compares the access mode.
        /// </summary>
        public bool Equals(ComponentType other) => ManagedType == other.ManagedType;
        public override bool Equals(object obj) => obj is ComponentType c && Equals(c);
        public override int GetHashCode() => ManagedType?.GetHashCode() ?? 0;
        public override string ToString() => ManagedType?.Name ?? "None";
    }
}
