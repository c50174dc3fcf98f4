// Stand-in for VContainer.Unity.ParentReference: names the parent scope of a LifetimeScope by type or object.
using System;

namespace VContainer.Unity
{
    [Serializable]
    public struct ParentReference
    {
        public string TypeName;
        [NonSerialized] public LifetimeScope Object;
        public Type Type { get; private set; }

        ParentReference(Type type) { Type = type; TypeName = type.FullName; Object = null; }

        public static ParentReference Create<T>() where T : LifetimeScope => new ParentReference(typeof(T));
    }
}
