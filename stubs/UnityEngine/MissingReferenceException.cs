// Stand-in for UnityEngine.MissingReferenceException: thrown on use of a destroyed object.
namespace UnityEngine
{
    public class MissingReferenceException : System.Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }
}
