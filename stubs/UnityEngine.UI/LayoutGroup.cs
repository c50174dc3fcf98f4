// Stand-in for Unity UI's LayoutGroup: padding, the child rects and the axis helpers layouts use; no layout pass runs.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        public RectOffset padding { get => m_Padding; set => m_Padding = value; }
        public TextAnchor childAlignment { get; set; }

        private readonly Vector2[] m_Input = new Vector2[2];
        private readonly float[] m_Flexible = new float[2];

        public RectTransform rectTransform => transform as RectTransform;

        protected List<RectTransform> rectChildren
        {
            get
            {
                var list = new List<RectTransform>();
                for (int i = 0; i < transform.childCount; i++)
                {
                    var child = transform.GetChild(i) as RectTransform;
                    if (child == null || !child.gameObject.activeInHierarchy) continue;
                    var element = child.GetComponent<LayoutElement>();
                    if (element != null && element.ignoreLayout) continue;
                    list.Add(child);
                }
                return list;
            }
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        public float preferredWidth => m_Input[0].y;
        public float preferredHeight => m_Input[1].y;

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            m_Input[axis] = new Vector2(totalMin, totalPreferred);
            m_Flexible[axis] = totalFlexible;
        }

        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null) return;
            var anchored = rect.anchoredPosition;
            var delta = rect.sizeDelta;
            // Anchors are left as they are here, so the position is right only for top-left
            // anchors; Unity's LayoutGroup first sets the child's anchors to the parent's left or
            // top edge.
            if (axis == 0) { anchored.x = pos + size * rect.pivot.x; delta.x = size; }
            else { anchored.y = -pos - size * (1f - rect.pivot.y); delta.y = size; }
            rect.anchoredPosition = anchored;
            rect.sizeDelta = delta;
        }
    }
}
