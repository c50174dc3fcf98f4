// Stand-in for Unity UI's LayoutUtility: preferred sizes from a LayoutElement, else the rect's size.
namespace UnityEngine.UI
{
    public static class LayoutUtility
    {
        public static float GetPreferredWidth(RectTransform rect)
        {
            var element = rect.GetComponent<LayoutElement>();
            return element != null && element.preferredWidth >= 0 ? element.preferredWidth : rect.sizeDelta.x;
        }

        public static float GetPreferredHeight(RectTransform rect)
        {
            var element = rect.GetComponent<LayoutElement>();
            return element != null && element.preferredHeight >= 0 ? element.preferredHeight : rect.sizeDelta.y;
        }
    }
}
