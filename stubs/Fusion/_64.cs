// Stand-in for Fusion's _64: storage for 64 characters of a NetworkString (4 bytes each, as Fusion lays it out).
namespace Fusion
{
    public unsafe struct _64 : IFixedStorage
    {
        private fixed int _data[64];
    }
}
