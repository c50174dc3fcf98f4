// Stand-in for Unity Addressables' ResourceLocationMap: a catalog that is one folder, its keys the file names.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public class ResourceLocationMap : IResourceLocator
    {
        public string LocatorId { get; }

        public IEnumerable<object> Keys => Directory.GetFiles(LocatorId)
            .Select(path => (object)Path.GetFileNameWithoutExtension(path));

        public ResourceLocationMap(string folder)
        {
            LocatorId = folder;
        }

        /// <summary>
        /// A key names a file of the folder, with or without its extension.
        /// </summary>
        public bool TryFindFile(string key, out string path)
        {
            path = Path.Combine(LocatorId, key);
            if (File.Exists(path))
                return true;
            path = Directory.GetFiles(LocatorId, key + ".*").FirstOrDefault();
            return path != null;
        }
    }
}
