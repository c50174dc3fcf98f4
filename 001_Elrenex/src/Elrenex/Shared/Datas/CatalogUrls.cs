using System;
using System.Collections.Generic;

namespace Elrenex.Shared.Datas
{
    /// <summary>A world package's catalogs-lock.json: each catalog alias with the catalog URL per platform.</summary>
    [Serializable]
    public class CatalogUrls : Dictionary<string, CatalogUrl>
    {
    }
}
