namespace Elrenex.Core.Settings.Sound
{
    /// <summary>
    /// Priority of an environment sound source.
    /// </summary>
    public enum AudioSourceType
    {
        ENVIRONMENT,
        WALK_AREA
    }
}
