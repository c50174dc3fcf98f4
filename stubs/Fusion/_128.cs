// Stand-in for Fusion's _128: storage for 128 characters of a NetworkString (4 bytes each, as Fusion lays it out).
namespace Fusion
{
    public unsafe struct _128 : IFixedStorage
    {
        private fixed int _data[128];
    }
}
