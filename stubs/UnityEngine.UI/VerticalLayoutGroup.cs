// Stand-in for Unity UI's VerticalLayoutGroup: holds its settings; no layout pass runs.
namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}
