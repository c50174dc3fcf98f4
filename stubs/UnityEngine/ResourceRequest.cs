// Stand-in for UnityEngine.ResourceRequest: Resources.LoadAsync's operation; the asset is loaded from the folder.
namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset => m_Asset;
        public ResourceRequest() { }
        internal ResourceRequest(System.Func<bool> poll) : base(poll) { }
    }
}
