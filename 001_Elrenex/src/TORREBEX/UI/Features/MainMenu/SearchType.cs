/*
 * Search targets: avatar, world or user, valued 0 to 2.
 */
namespace TORREBEX.UI.Features.MainMenu
{
    public enum SearchType
    {
        Avatar,
        World,
        User
    }
}
