// Stand-in for Fusion's _2: storage for 2 characters of a NetworkString (4 bytes each, as Fusion lays it out).
namespace Fusion
{
    public unsafe struct _2 : IFixedStorage
    {
        private fixed int _data[2];
    }
}
