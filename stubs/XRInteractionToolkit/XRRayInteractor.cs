// Stand-in for the XR Interaction Toolkit's XRRayInteractor: a ray whose current hit a test or the physics stand-in sets.
using UnityEngine.EventSystems;
using UnityEngine.XR.Interaction.Toolkit.UI;

namespace UnityEngine.XR.Interaction.Toolkit
{
    public class XRRayInteractor : MonoBehaviour
    {
        public HoverEnterEvent hoverEntered { get; } = new HoverEnterEvent();
        public HoverExitEvent hoverExited { get; } = new HoverExitEvent();
        public UIHoverEnterEvent uiHoverEntered { get; } = new UIHoverEnterEvent();
        public UIHoverExitEvent uiHoverExited { get; } = new UIHoverExitEvent();

        public RaycastHit? CurrentHit { get; set; }
        public RaycastResult? CurrentUIHit { get; set; }

        public bool TryGetCurrent3DRaycastHit(out RaycastHit raycastHit)
        {
            raycastHit = CurrentHit ?? default;
            return CurrentHit.HasValue;
        }

        public bool TryGetCurrentRaycast(out RaycastHit? raycastHit, out int raycastHitIndex, out RaycastResult? uiRaycastHit,
            out int uiRaycastHitIndex, out bool isUIHitClosest)
        {
            raycastHit = CurrentHit;
            uiRaycastHit = CurrentUIHit;
            raycastHitIndex = CurrentHit.HasValue ? 1 : 0;
            uiRaycastHitIndex = CurrentUIHit.HasValue ? 1 : 0;
            // Here any UI hit counts as the closest; the toolkit compares the distances of the two
            // hits.
            isUIHitClosest = CurrentUIHit.HasValue;
            return CurrentHit.HasValue || CurrentUIHit.HasValue;
        }

        public bool IsOverUIGameObject() => CurrentUIHit.HasValue;
    }
}
