// Stand-in for Unity Addressables' IResourceLocation: where an asset and its bundles are.
using System.Collections.Generic;

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string InternalId { get; }
        string PrimaryKey { get; }
        IList<IResourceLocation> Dependencies { get; }
        object Data { get; }
    }
}
