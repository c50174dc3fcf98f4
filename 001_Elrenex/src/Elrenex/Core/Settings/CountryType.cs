namespace Elrenex.Core.Settings
{
    /// <summary>
    /// In the order of the location section's dropdown.
    /// </summary>
    public enum CountryType
    {
        Unknown,
        UnitedStates,
        UnitedKingdom,
        Canada,
        Australia,
        Japan,
        Germany,
        France
    }
}
