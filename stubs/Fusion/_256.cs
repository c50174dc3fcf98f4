// Stand-in for Fusion's _256: storage for 256 characters of a NetworkString (4 bytes each, as Fusion lays it out).
namespace Fusion
{
    public unsafe struct _256 : IFixedStorage
    {
        private fixed int _data[256];
    }
}
