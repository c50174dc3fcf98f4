// Stand-in for UnityEngine.ExecuteAlways: kept as metadata.
namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class ExecuteAlways : System.Attribute
    {
    }
}
