// Stand-in for UnityEngine.HelpURLAttribute: kept as metadata.
namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class HelpURLAttribute : System.Attribute
    {
        public string URL { get; }
        public HelpURLAttribute(string url) { URL = url; }
    }
}
