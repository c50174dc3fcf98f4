// Stand-in for UnityEngine.Serialization.FormerlySerializedAsAttribute: kept as metadata.
namespace UnityEngine.Serialization
{
    [System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : System.Attribute
    {
        public string oldName { get; }
        public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
    }
}
