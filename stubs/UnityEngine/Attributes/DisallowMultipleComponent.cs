// Stand-in for UnityEngine.DisallowMultipleComponent: kept as metadata (read by the engine stand-in).
namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class DisallowMultipleComponent : System.Attribute
    {
    }
}
