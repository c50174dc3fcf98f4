// Stand-in for TMPro.TextWrappingModes: how a text wraps (labels only).
namespace TMPro
{
    public enum TextWrappingModes
    {
        NoWrap = 0,
        Normal = 1,
        PreserveWhitespace = 2,
        PreserveWhitespaceNoWrap = 3
    }
}
