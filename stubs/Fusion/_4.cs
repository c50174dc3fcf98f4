// Stand-in for Fusion's _4: storage for 4 characters of a NetworkString (4 bytes each, as Fusion lays it out).
namespace Fusion
{
    public unsafe struct _4 : IFixedStorage
    {
        private fixed int _data[4];
    }
}
