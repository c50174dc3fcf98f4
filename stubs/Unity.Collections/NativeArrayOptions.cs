// Stand-in for Unity.Collections' NativeArrayOptions (managed arrays are always cleared).
namespace Unity.Collections
{
    public enum NativeArrayOptions
    {
        UninitializedMemory = 0,
        ClearMemory = 1
    }
}
