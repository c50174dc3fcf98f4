using System;

namespace Elrenex.Shared.Datas
{
    /// <summary>One catalog's URL per platform.</summary>
    [Serializable]
    public class CatalogUrl
    {
        public string windows;
        public string android;
    }
}
