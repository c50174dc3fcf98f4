namespace Elrenex.Core.Json.Converter
{
    /// <summary>The older name of Vector3JsonConverter, which layouts are still read with.</summary>
    public class Vector3Converter : Vector3JsonConverter
    {
    }
}
