// Stand-in for the XR Interaction Toolkit's HoverEnterEvent.
using UnityEngine.Events;

namespace UnityEngine.XR.Interaction.Toolkit
{
    public class HoverEnterEvent : UnityEvent<HoverEnterEventArgs> { }
}
