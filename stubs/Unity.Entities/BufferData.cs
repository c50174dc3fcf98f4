// Part of the Unity.Entities stand-in: the element list behind one entity's DynamicBuffer.
using System;

namespace Unity.Entities
{
    internal sealed class BufferData<T> where T : struct
    {
        public T[] items = new T[8];
        public int length;

        public BufferData<T> Clone()
        {
            var c = new BufferData<T> { items = (T[])items.Clone(), length = length };
            return c;
        }

        public void EnsureCapacity(int capacity)
        {
            if (items.Length < capacity) Array.Resize(ref items, Math.Max(capacity, items.Length * 2));
        }
    }
}
