// Stand-in for Unity's DownloadHandlerFile: writes the body to a file.
using System.IO;

namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        private readonly string _path;
        private readonly bool _append;

        /// <summary>
        /// Stored but never read here, so an aborted download leaves its file, unlike Unity.
        /// </summary>
        public bool removeFileOnAbort { get; set; }

        public DownloadHandlerFile(string path) : this(path, false) { }

        public DownloadHandlerFile(string path, bool append)
        {
            _path = path;
            _append = append;
        }

        protected override void OnContentReceived(byte[] content)
        {
            var folder = Path.GetDirectoryName(_path);
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            using var stream = new FileStream(_path, _append ? FileMode.Append : FileMode.Create, FileAccess.Write);
            stream.Write(content, 0, content.Length);
        }

        protected override byte[] GetData() => null;

        protected override string GetText() => null;
    }
}
