// Stand-in for Fusion's _4: a NetworkString size of 4 characters.
namespace Fusion
{
    public struct _4 : IFixedStorage
    {
        public int Length => 4;
    }
}
