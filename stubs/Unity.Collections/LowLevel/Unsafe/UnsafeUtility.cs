// Stand-in for Unity.Collections.LowLevel.Unsafe's UnsafeUtility: size and raw element read/write on plain pointers.
namespace Unity.Collections.LowLevel.Unsafe
{
    /// <summary>
    /// Its generic methods require an unmanaged T, where Unity's accept any struct.
    /// </summary>
    public static unsafe class UnsafeUtility
    {
        public static int SizeOf<T>() where T : unmanaged => sizeof(T);

        public static T ReadArrayElement<T>(void* source, int index) where T : unmanaged => ((T*)source)[index];

        public static void WriteArrayElement<T>(void* destination, int index, T value) where T : unmanaged => ((T*)destination)[index] = value;

        public static void MemCpy(void* destination, void* source, long size) => System.Buffer.MemoryCopy(source, destination, size, size);
    }
}
