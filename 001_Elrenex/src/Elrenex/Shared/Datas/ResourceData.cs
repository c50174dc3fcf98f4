using System;

namespace Elrenex.Shared.Datas
{
    /// <summary>
    /// A downloadable resource: its key and version.
    /// </summary>
    [Serializable]
    public class ResourceData
    {
        public string key;
        public string version;
        public string type;
    }
}
