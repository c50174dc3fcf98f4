// Stand-in for UnityEngine.Caching: the asset-bundle cache is the Addressables stand-in's record of downloaded files.
namespace UnityEngine
{
    public static class Caching
    {
        public static bool ClearCache()
        {
            AddressableAssets.Addressables.ClearDownloadedFiles();
            return true;
        }
    }
}
