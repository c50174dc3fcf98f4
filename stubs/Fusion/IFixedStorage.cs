// Stand-in for Fusion's IFixedStorage: the size marker of NetworkString (its Length in characters).
namespace Fusion
{
    public interface IFixedStorage
    {
        int Length { get; }
    }
}
