// Stand-in for XR Hands' XRHandTrackingEvents: raises trackingChanged when a hand is found or lost.
using UnityEngine.Events;

namespace UnityEngine.XR.Hands
{
    public class XRHandTrackingEvents : MonoBehaviour
    {
        public UnityEvent<bool> trackingChanged { get; } = new UnityEvent<bool>();
        public bool handIsTracked { get; private set; }

        public void SetTracked(bool tracked)
        {
            if (handIsTracked == tracked) return;
            handIsTracked = tracked;
            trackingChanged.Invoke(tracked);
        }
    }
}
