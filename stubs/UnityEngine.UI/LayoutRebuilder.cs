// Stand-in for Unity UI's LayoutRebuilder: runs the layout groups' passes on the given rect at once.
namespace UnityEngine.UI
{
    public class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            foreach (var group in layoutRoot.GetComponents<LayoutGroup>())
            {
                group.CalculateLayoutInputHorizontal();
                group.CalculateLayoutInputVertical();
                group.SetLayoutHorizontal();
                group.SetLayoutVertical();
            }
        }

        public static void MarkLayoutForRebuild(RectTransform rect) => ForceRebuildLayoutImmediate(rect);
    }
}
