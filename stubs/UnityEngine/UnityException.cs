// Stand-in for UnityEngine.UnityException.
namespace UnityEngine
{
    public class UnityException : System.Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, System.Exception inner) : base(message, inner) { }
    }
}
