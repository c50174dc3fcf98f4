// Stand-in for Ready Player Me's AvatarCache: nothing is downloaded, so the cache is always empty.
namespace ReadyPlayerMe.Core
{
    public static class AvatarCache
    {
        public static float GetCacheSizeInMb() => 0f;
        public static void Clear() { }
    }
}
