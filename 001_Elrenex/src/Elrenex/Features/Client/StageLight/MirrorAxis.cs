namespace Elrenex.Features.Client.StageLight
{
    /// <summary>
    /// Axis a group's lights are mirrored on. Callers use two spellings; each upper-case name
    /// shares the number of its short form.
    /// </summary>
    public enum MirrorAxis
    {
        None = 0,
        X = 1,
        Y = 2,
        Z = 3,
        NONE = None,
        X_AXIS = X,
        Y_AXIS = Y,
        Z_AXIS = Z
    }
}
