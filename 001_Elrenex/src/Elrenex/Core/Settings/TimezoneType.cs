namespace Elrenex.Core.Settings
{
    /// <summary>
    /// In the order of the location section's dropdown.
    /// </summary>
    public enum TimezoneType
    {
        UTC,
        UTC_Minus_12,
        UTC_Minus_11,
        UTC_Minus_10,
        UTC_Minus_09,
        UTC_Minus_08,
        UTC_Minus_07,
        UTC_Minus_06,
        UTC_Minus_05,
        UTC_Plus_00,
        UTC_Plus_01,
        UTC_Plus_02,
        UTC_Plus_03,
        UTC_Plus_07,
        UTC_Plus_08,
        UTC_Plus_09,
        UTC_Plus_10,
        UTC_Plus_12
    }
}
