// Stand-in for Fusion's ScriptHeaderBackColor: inspector header colours.
namespace Fusion
{
    public enum ScriptHeaderBackColor
    {
        None,
        Gray,
        Blue,
        Red,
        Green,
        Orange,
        Black,
        Steel,
        Sand,
        Olive,
        Cyan,
        Violet
    }
}
