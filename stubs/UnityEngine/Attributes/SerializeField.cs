// Stand-in for UnityEngine.SerializeField: kept as metadata (read by the engine stand-in).
namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class SerializeField : System.Attribute
    {
    }
}
