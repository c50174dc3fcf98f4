// Stand-in for Unity UI's AspectRatioFitter: holds its mode and ratio.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }
        public AspectMode aspectMode { get; set; }
        public float aspectRatio { get; set; } = 1f;
    }
}
