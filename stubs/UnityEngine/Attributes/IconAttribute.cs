// Stand-in for UnityEngine.IconAttribute: kept as metadata.
namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class IconAttribute : System.Attribute
    {
        public string path { get; }
        public IconAttribute(string path) { this.path = path; }
    }
}
