// Stand-in for UnityEngine.Networking.UnityWebRequestAsyncOperation: the AsyncOperation of a web request, completed on
// the main thread (in a frame of the engine's loop) once the request has ended.
namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }
    }
}
