// Stand-in for TextMesh Pro's TextAlignmentOptions.
namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100
    }
}
