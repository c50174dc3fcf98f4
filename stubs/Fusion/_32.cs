// Stand-in for Fusion's _32: storage for 32 characters of a NetworkString (4 bytes each, as Fusion lays it out).
namespace Fusion
{
    public unsafe struct _32 : IFixedStorage
    {
        private fixed int _data[32];
    }
}
