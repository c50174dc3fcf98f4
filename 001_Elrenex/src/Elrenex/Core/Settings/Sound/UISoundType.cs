namespace Elrenex.Core.Settings.Sound
{
    /// <summary>
    /// UI sounds; the value is the index into SoundSettings.AudioClips.
    /// </summary>
    public enum UISoundType
    {
        BTN_CLICK,
        ButtonHover,
        Hover,
        Select,
        Pressed,
        SelectionItem,
        HoverIemItem,
        ButtonEnterToast,
        ButtonToastClick,
        NotificationDropdown
    }
}
