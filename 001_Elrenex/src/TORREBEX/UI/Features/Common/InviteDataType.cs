/*
 * Invite subjects: avatar, world or event, valued 0 to 2.
 */
namespace TORREBEX.UI.Features.Common
{
    public enum InviteDataType
    {
        Avatar,
        World,
        Event,
    }
}
