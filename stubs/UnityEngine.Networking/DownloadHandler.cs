// Stand-in for UnityEngine.Networking.DownloadHandler: only what UniTask's sources need so far; developer A fills it in.
namespace UnityEngine.Networking
{
    public class DownloadHandler : System.IDisposable
    {
        public virtual string text { get; }
        public virtual byte[] data { get; }
        public string error { get; internal set; }
        public void Dispose() { }
    }
}
