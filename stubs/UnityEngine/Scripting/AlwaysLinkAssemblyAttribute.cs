// Stand-in for UnityEngine.Scripting.AlwaysLinkAssemblyAttribute: kept as metadata.
namespace UnityEngine.Scripting
{
    [System.AttributeUsage(System.AttributeTargets.Assembly, Inherited = true, AllowMultiple = false)]
    public class AlwaysLinkAssemblyAttribute : System.Attribute
    {
    }
}
