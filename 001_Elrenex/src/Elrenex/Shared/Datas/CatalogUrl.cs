namespace Elrenex.Shared.Datas
{
    /// <summary>The URL of one addressable catalog, per platform.</summary>
    public class CatalogUrl
    {
        public string windows;
        public string android;
    }
}
