// Stand-in for Fusion's _16: a NetworkString size of 16 characters.
namespace Fusion
{
    public struct _16 : IFixedStorage
    {
        public int Length => 16;
    }
}
