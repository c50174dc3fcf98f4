// Stand-in for Fusion's IFixedStorage: marks the fixed-size storage structs of NetworkString.
namespace Fusion
{
    public interface IFixedStorage
    {
    }
}
