// Stand-in for UnityEngine.Scripting.PreserveAttribute: kept as metadata.
namespace UnityEngine.Scripting
{
    [System.AttributeUsage(System.AttributeTargets.All, Inherited = true, AllowMultiple = false)]
    public class PreserveAttribute : System.Attribute
    {
    }
}
