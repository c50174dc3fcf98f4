// Stand-in for UnityEngine.AudioClipLoadType.
namespace UnityEngine
{
    public enum AudioClipLoadType { DecompressOnLoad = 0, CompressedInMemory = 1, Streaming = 2 }
}
