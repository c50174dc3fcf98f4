// Stand-in for UnityEngine.SerializeReference: kept as metadata (read by the engine stand-in).
namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class SerializeReference : System.Attribute
    {
    }
}
