// Stand-in for UnityEngine.Networking.DownloadHandler: holds the response body a UnityWebRequest received (first
// written by the engine stand-in's developer for UniTask, filled in by A).
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : System.IDisposable
    {
        public virtual string text => GetText();
        public virtual byte[] data => GetData();
        public string error { get; internal set; }
        public virtual void Dispose() { }

        private byte[] _data;

        public bool isDone { get; private set; }

        protected virtual byte[] GetData() => _data;

        protected virtual string GetText() => _data == null ? null : Encoding.UTF8.GetString(_data);

        /// <summary>Called by UnityWebRequest with the whole body once it has arrived.</summary>
        internal void ReceiveContent(byte[] content)
        {
            _data = content;
            OnContentReceived(content);
            isDone = true;
        }

        protected virtual void OnContentReceived(byte[] content) { }
    }
}
