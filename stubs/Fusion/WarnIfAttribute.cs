// Stand-in for Fusion's [WarnIf] inspector attribute: no effect outside the editor.
namespace Fusion
{
    [System.AttributeUsage(System.AttributeTargets.All, AllowMultiple = true)]
    public class WarnIfAttribute : System.Attribute
    {
        public WarnIfAttribute(string conditionMember, bool compareToValue, string message) { }

        public WarnIfAttribute(string conditionMember, double compareToValue, string message) { }
    }
}
