// Stand-in for Fusion's [UnitySerializeField] inspector attribute: no effect outside the editor.
namespace Fusion
{
    [System.AttributeUsage(System.AttributeTargets.Property | System.AttributeTargets.Field)]
    public class UnitySerializeFieldAttribute : System.Attribute { }
}
