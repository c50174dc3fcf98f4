using UnityEngine;

namespace Elrenex.QuickOutline.Scripts
{
    /// <summary>
    /// Outline highlight of an object's renderers: the mode says which parts are outlined, and a
    /// width of 0 hides it.
    /// </summary>
    public class OutlineCustom : MonoBehaviour
    {
        public enum Mode
        {
            OutlineAll,
            OutlineVisible,
            OutlineHidden,
            OutlineAndSilhouette,
            SilhouetteOnly
        }

        [SerializeField] private Mode outlineMode;
        [SerializeField] private Color outlineColor = Color.white;
        [SerializeField, Range(0f, 10f)] private float outlineWidth = 2f;

        public Mode OutlineMode
        {
            get => outlineMode;
            set => outlineMode = value;
        }

        public Color OutlineColor
        {
            get => outlineColor;
            set => outlineColor = value;
        }

        public float OutlineWidth
        {
            get => outlineWidth;
            set => outlineWidth = value;
        }

        public bool IsShown => enabled && outlineWidth > 0f;
    }
}
