/*
 * Popup notification kinds; None is zero, so it is the default.
 */
namespace Elrenex.POPUP_NOTIFICATION
{
    public enum NotificationType
    {
        None,
        SUCCESS,
        ERROR
    }
}
