namespace Elrenex.Core.Settings.Sound
{
    /// <summary>
    /// When the microphone icon shows. The sheet and the section spell the values differently.
    /// </summary>
    public enum MicIconVisibility
    {
        ALWAYS,
        WHEN_MUTED,
        WHEN_ACTIVITY,
        Always = ALWAYS,
        WhenMuted = WHEN_MUTED,
        WhenActivity = WHEN_ACTIVITY
    }
}
