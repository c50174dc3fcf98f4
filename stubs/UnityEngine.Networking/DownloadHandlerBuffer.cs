// Stand-in for UnityEngine.Networking.DownloadHandlerBuffer: keeps the response body in memory (first written by the
// engine stand-in's developer for UniTask, filled in by A).
namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) => www?.downloadHandler?.text;
    }
}
