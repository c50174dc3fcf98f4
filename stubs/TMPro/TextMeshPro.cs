// Stand-in for TextMesh Pro's TextMeshPro: a world-space text that holds its string.
namespace TMPro
{
    public class TextMeshPro : TMP_Text { }
}
