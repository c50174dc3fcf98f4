// Stand-in for UnityEngine.Scripting.RequiredMemberAttribute: kept as metadata.
namespace UnityEngine.Scripting
{
    [System.AttributeUsage(System.AttributeTargets.All, Inherited = true, AllowMultiple = false)]
    public class RequiredMemberAttribute : System.Attribute
    {
    }
}
