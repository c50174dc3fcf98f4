// Stand-in for Unity.Collections' NativeParallelMultiHashMapIterator<TKey>: the position while walking one key's values.
namespace Unity.Collections
{
    public struct NativeParallelMultiHashMapIterator<TKey> where TKey : struct
    {
        internal TKey key;
        internal int index;

        public TKey GetKey() => key;
    }
}
