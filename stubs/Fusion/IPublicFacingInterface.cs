// Stand-in for Fusion's IPublicFacingInterface: a marker for classes that face the user's code.
namespace Fusion
{
    public interface IPublicFacingInterface
    {
    }
}
