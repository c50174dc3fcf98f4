namespace Elrenex.Core.Json.Converter
{
    /// <summary>The older name of ColorJsonConverter, which layouts are still read with.</summary>
    public class ColorConverter : ColorJsonConverter
    {
    }
}
