namespace Elrenex.Core.Settings
{
    /// <summary>
    /// In the order of the graphics section's dropdown: Disable, x2, x4, x8, x16.
    /// </summary>
    public enum AntiAliasingLevel
    {
        Disable,
        X2,
        X4,
        X8,
        X16
    }
}
