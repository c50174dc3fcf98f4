// Stand-in for Fusion's _512: storage for 512 characters of a NetworkString (4 bytes each, as Fusion lays it out).
namespace Fusion
{
    public unsafe struct _512 : IFixedStorage
    {
        private fixed int _data[512];
    }
}
