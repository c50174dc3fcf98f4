// Stand-in for UnityEngine.Networking.DownloadHandlerBuffer: only what UniTask's sources need so far; developer A fills it in.
namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }
}
