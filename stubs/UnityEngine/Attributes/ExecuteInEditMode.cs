// Stand-in for UnityEngine.ExecuteInEditMode: kept as metadata.
namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class ExecuteInEditMode : System.Attribute
    {
    }
}
