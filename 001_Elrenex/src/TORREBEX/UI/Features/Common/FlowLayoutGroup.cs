/*
 * Arranges child rects left to right in rows, wrapping to a new row when the next child's
 * preferred width would cross the right padding edge. Both layout input passes walk the children
 * with the same wrapping rule. The horizontal pass only measures and reports the total height,
 * while the vertical pass places each child. The two SetLayout overrides are empty, so all
 * placement happens during the vertical input pass.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TORREBEX.UI.Features.Common
{
    [AddComponentMenu("Layout/Flow Layout Group")]
    public class FlowLayoutGroup : LayoutGroup
    {
        /// <summary>
        /// Gap added after each child on a row; spacingY is the gap added between rows.
        /// </summary>
        public float spacingX = 10f;
        public float spacingY = 10f;
        public bool childForceExpandWidth = false;
        public bool childForceExpandHeight = false;
        
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            float containerWidth = rectTransform.rect.width;
            int childCount = rectChildren.Count;
            float xPos = padding.left;
            float yPos = padding.top;
            float lineHeight = 0f;
            for (int i = 0; i < childCount; i++)
            {
                RectTransform child = rectChildren[i];
                float childWidth = LayoutUtility.GetPreferredWidth(child);
                float childHeight = LayoutUtility.GetPreferredHeight(child);
                // A child wraps only if it would overflow and is not the first on its row. For
                // example, with width 200, padding 10 on each side, spacing 10 and 100-wide
                // children, the second child would start at x 120, and 120+100 > 190, so it moves
                // to a new row. A child wider than the whole row still stays on the row it starts.
                if (xPos + childWidth > containerWidth - padding.right && xPos > padding.left)
                {
                    xPos = padding.left;
                    yPos += lineHeight + spacingY;
                    lineHeight = 0;
                }
                xPos += childWidth + spacingX;
                lineHeight = Mathf.Max(lineHeight, childHeight);
            }
            // Example: top and bottom padding 10, spacingY 10 and two rows 30 high. yPos ends at
            // 10+30+10 = 50, so the total is 50+30+10 = 90.
            float totalHeight = yPos + lineHeight + padding.bottom;
            // Reports the height as the min, preferred and flexible value of axis 1, the vertical
            // axis.
            SetLayoutInputForAxis(totalHeight, totalHeight, totalHeight, 1);
        }

        public override void CalculateLayoutInputVertical()
        {
            float containerWidth = rectTransform.rect.width;
            int childCount = rectChildren.Count;
            float xPos = padding.left;
            float yPos = padding.top;
            float lineHeight = 0f;
            for (int i = 0; i < childCount; i++)
            {
                RectTransform child = rectChildren[i];
                float childWidth = LayoutUtility.GetPreferredWidth(child);
                float childHeight = LayoutUtility.GetPreferredHeight(child);
                if (xPos + childWidth > containerWidth - padding.right && xPos > padding.left)
                {
                    xPos = padding.left;
                    yPos += lineHeight + spacingY;
                    lineHeight = 0;
                }
                // Children are positioned here with the same x/y bookkeeping as the measuring
                // pass, so their placement matches the reported height.
                SetChildAlongAxis(child, 0, xPos, childWidth);
                SetChildAlongAxis(child, 1, yPos, childHeight);
                xPos += childWidth + spacingX;
                lineHeight = Mathf.Max(lineHeight, childHeight);
            }
        }

        public override void SetLayoutHorizontal() { }

        public override void SetLayoutVertical() { }
    }
}
