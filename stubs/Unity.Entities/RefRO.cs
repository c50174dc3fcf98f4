// Stand-in for Unity.Entities' RefRO<T>: a read-only reference to one entity's component value.
namespace Unity.Entities
{
    public readonly struct RefRO<T> where T : struct
    {
        private readonly T[] m_Values;
        private readonly int m_Index;

        internal RefRO(T[] values, int index) { m_Values = values; m_Index = index; }

        public bool IsValid => m_Values != null;
        public ref readonly T ValueRO => ref m_Values[m_Index];
    }
}
