// Part of the Unity.Entities stand-in: one component type's values for every entity slot (managed storage).
using System;

namespace Unity.Entities
{
    internal abstract class ComponentStore
    {
        public readonly Type Type;
        public bool[] present = new bool[16];
        public int version;

        protected ComponentStore(Type type) { Type = type; }

        public bool Has(int index) => index >= 0 && index < present.Length && present[index];

        public virtual void EnsureCapacity(int capacity)
        {
            if (present.Length < capacity) Array.Resize(ref present, Math.Max(capacity, present.Length * 2));
        }

        public abstract void AddDefault(int index);
        public abstract void Remove(int index);
        public abstract object GetBoxed(int index);
        public abstract void SetBoxed(int index, object value);
        public abstract void CopyValue(int from, ComponentStore to, int toIndex);
    }

    internal sealed class ComponentStore<T> : ComponentStore
    {
        public T[] values = new T[16];
        private readonly Func<T> m_Create;
        private readonly Func<T, T> m_Clone;

        public ComponentStore(Type type, Func<T> create, Func<T, T> clone) : base(type)
        {
            m_Create = create;
            m_Clone = clone;
        }

        public override void EnsureCapacity(int capacity)
        {
            base.EnsureCapacity(capacity);
            if (values.Length < present.Length) Array.Resize(ref values, present.Length);
        }

        public override void AddDefault(int index)
        {
            EnsureCapacity(index + 1);
            if (present[index]) return;
            present[index] = true;
            values[index] = m_Create != null ? m_Create() : default;
            version++;
        }

        public void Set(int index, T value)
        {
            EnsureCapacity(index + 1);
            present[index] = true;
            values[index] = value;
            version++;
        }

        public override void Remove(int index)
        {
            if (!Has(index)) return;
            present[index] = false;
            values[index] = default;
            version++;
        }

        public override object GetBoxed(int index) => values[index];
        public override void SetBoxed(int index, object value) => values[index] = (T)value;

        public override void CopyValue(int from, ComponentStore to, int toIndex)
        {
            T v = values[from];
            ((ComponentStore<T>)to).Set(toIndex, m_Clone != null ? m_Clone(v) : v);
        }
    }
}
