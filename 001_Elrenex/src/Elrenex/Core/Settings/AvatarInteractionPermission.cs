/*
 * Numbered 0, 1 and 2 in this order, as Json.NET writes them by default.
 */
namespace Elrenex.Core.Settings
{
    public enum AvatarInteractionPermission
    {
        Nobody,
        Friends,
        Everyone
    }
}
