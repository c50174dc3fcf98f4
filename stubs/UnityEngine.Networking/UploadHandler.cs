// Stand-in for Unity's UploadHandler: the request body of a UnityWebRequest.
using System;

namespace UnityEngine.Networking
{
    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public float progress => 1f;

        public virtual void Dispose() { }
    }
}
