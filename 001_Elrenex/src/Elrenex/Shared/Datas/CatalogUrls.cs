using System.Collections.Generic;

namespace Elrenex.Shared.Datas
{
    /// <summary>catalogs-lock.json of a world package: each catalog alias with its catalog URL per platform.</summary>
    public class CatalogUrls : Dictionary<string, CatalogUrl>
    {
    }
}
