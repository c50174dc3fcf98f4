// Stand-in for Unity Addressables' ResourceLocationBase: a plain resource location.
using System.Collections.Generic;

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    /// <summary>
    /// Holds only keys, dependencies and data, whereas Addressables' class also carries a provider
    /// id and a resource type.
    /// </summary>
    public class ResourceLocationBase : IResourceLocation
    {
        public string InternalId { get; }
        public string PrimaryKey { get; }
        public IList<IResourceLocation> Dependencies { get; } = new List<IResourceLocation>();
        public object Data { get; set; }

        public ResourceLocationBase(string primaryKey, string internalId)
        {
            PrimaryKey = primaryKey;
            InternalId = internalId;
        }
    }
}
