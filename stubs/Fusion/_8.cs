// Stand-in for Fusion's _8: storage for 8 characters of a NetworkString (4 bytes each, as Fusion lays it out).
namespace Fusion
{
    public unsafe struct _8 : IFixedStorage
    {
        private fixed int _data[8];
    }
}
