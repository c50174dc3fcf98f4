// Stand-in for Fusion's [WarnIf] inspector attribute: no effect outside the editor.
namespace Fusion
{
<<<<<<< HEAD
    [System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property, AllowMultiple = true)]
    public class WarnIfAttribute : System.Attribute
    {
        public WarnIfAttribute(string conditionMember, bool compareToValue, string message) { }
=======
    [System.AttributeUsage(System.AttributeTargets.All, AllowMultiple = true)]
    public class WarnIfAttribute : System.Attribute
    {
        public WarnIfAttribute(string conditionMember, bool compareToValue, string message) { }

        public WarnIfAttribute(string conditionMember, double compareToValue, string message) { }
>>>>>>> main
    }
}
