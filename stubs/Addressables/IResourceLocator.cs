// Stand-in for Unity Addressables' IResourceLocator: a loaded content catalog.
using System.Collections.Generic;

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        string LocatorId { get; }
        IEnumerable<object> Keys { get; }
    }
}
