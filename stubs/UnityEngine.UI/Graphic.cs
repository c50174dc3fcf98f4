// Stand-in for Unity UI's Graphic: a colour, a material and a raycast flag; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public virtual Material material { get; set; }
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            var c = color;
            c.a = alpha;
            color = c;
        }

        public virtual void SetAllDirty() { }
    }
}
