// Stand-in for Fusion's [ScriptHelp] inspector attribute: no effect outside the editor.
namespace Fusion
{
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class ScriptHelpAttribute : System.Attribute
    {
        public ScriptHeaderBackColor BackColor { get; set; }
    }
}
