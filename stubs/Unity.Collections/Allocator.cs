// Stand-in for Unity.Collections' Allocator: the allocator labels (all storage here is managed memory).
namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid = 0,
        None = 1,
        Temp = 2,
        TempJob = 3,
        Persistent = 4,
        AudioKernel = 5,
        Domain = 6
    }
}
