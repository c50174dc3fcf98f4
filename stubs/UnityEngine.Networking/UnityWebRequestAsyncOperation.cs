// Stand-in for UnityEngine.Networking.UnityWebRequestAsyncOperation: the AsyncOperation of a web request (developer A
// completes it when the request ends).
namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }
}
