// Stand-in for UnityEngine.NonReorderableAttribute: kept as metadata.
namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class NonReorderableAttribute : PropertyAttribute
    {
    }
}
