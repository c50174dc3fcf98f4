// Stand-in for UnityEngine.Networking.UnityWebRequest: only what UniTask's sources need so far (written by the engine
// stand-in's developer); the API part's developer (A) adds the real HTTP requests and the members the app calls.
using System;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public Result result { get; internal set; }
        public string error { get; internal set; }
        public long responseCode { get; internal set; }
        public bool isDone { get; internal set; }
        public DownloadHandler downloadHandler { get; set; }

        public System.Collections.Generic.Dictionary<string, string> GetResponseHeaders() => null;
        public void Abort() { }
        public void Dispose() { }
    }
}
