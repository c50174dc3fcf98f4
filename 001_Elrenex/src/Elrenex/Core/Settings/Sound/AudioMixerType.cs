namespace Elrenex.Core.Settings.Sound
{
    /// <summary>
    /// The mixer channels. The second names are the spellings other callers use for the same
    /// channel; SOUND_BGM, ENVIRONMENT and ENVIRONMENT_LOOP get their own audio sources.
    /// </summary>
    public enum AudioMixerType
    {
        MASTER,
        UISoundEffects,
        WORLD,
        AVATARS,
        VOICES,
        BackgroundSound,
        ENVIRONMENTS,
        Notifications,
        MUSIC,
        SOUND_BGM,
        ENVIRONMENT,
        ENVIRONMENT_LOOP,
        SFX_UI = UISoundEffects,
        UI = UISoundEffects,
        BGSound = BackgroundSound,
        NotificationSound = Notifications
    }
}
