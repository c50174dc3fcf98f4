// Stand-in for UnityEngine.DelayedAttribute: kept as metadata.
namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class DelayedAttribute : PropertyAttribute
    {
    }
}
