// Stand-in for Fusion's _16: storage for 16 characters of a NetworkString (4 bytes each, as Fusion lays it out).
namespace Fusion
{
    public unsafe struct _16 : IFixedStorage
    {
        private fixed int _data[16];
    }
}
