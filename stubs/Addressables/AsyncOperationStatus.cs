// Stand-in for Unity Addressables' AsyncOperationStatus: the state of a stand-in operation.
namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }
}
