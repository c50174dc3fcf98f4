// Stand-in for Unity Addressables' AssetBundleRequestOptions: carries a bundle's size.
namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public class AssetBundleRequestOptions
    {
        public long BundleSize { get; set; }
    }
}
