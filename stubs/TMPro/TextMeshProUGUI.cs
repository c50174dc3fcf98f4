// Stand-in for TextMesh Pro's TextMeshProUGUI: a UI text that holds its string.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text { }
}
