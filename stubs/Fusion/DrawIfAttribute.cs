// Stand-in for Fusion's [DrawIf] inspector attribute: no effect outside the editor.
namespace Fusion
{
    [System.AttributeUsage(System.AttributeTargets.All, AllowMultiple = true)]
    public class DrawIfAttribute : System.Attribute
    {
        public DrawIfAttribute(string conditionMember) { }

        public DrawIfAttribute(string conditionMember, bool compareToValue) { }

        public DrawIfAttribute(string conditionMember, double compareToValue) { }
    }
}
