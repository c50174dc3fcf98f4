// Stand-in for UnityEngine.SelectionBaseAttribute: kept as metadata.
namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class SelectionBaseAttribute : System.Attribute
    {
    }
}
