// Stand-in for Unity.Entities' RefRW<T>: a read-write reference to one entity's component value.
namespace Unity.Entities
{
    public readonly struct RefRW<T> where T : struct
    {
        private readonly T[] m_Values;
        private readonly int m_Index;

        internal RefRW(T[] values, int index) { m_Values = values; m_Index = index; }

        public bool IsValid => m_Values != null;
        public ref T ValueRW => ref m_Values[m_Index];
        public ref readonly T ValueRO => ref m_Values[m_Index];
    }
}
