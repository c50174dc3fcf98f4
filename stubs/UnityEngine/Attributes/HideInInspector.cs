// Stand-in for UnityEngine.HideInInspector: kept as metadata.
namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class HideInInspector : System.Attribute
    {
    }
}
