namespace Elrenex.Core.Localization.Runtime
{
    /// <summary>
    /// Languages a pack can be loaded for; the name is the pack's file name (en_US.json).
    /// </summary>
    public enum CultureCodes
    {
        en_US,
        vi_VN
    }
}
