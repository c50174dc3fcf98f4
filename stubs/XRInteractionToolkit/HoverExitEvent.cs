// Stand-in for the XR Interaction Toolkit's HoverExitEvent.
using UnityEngine.Events;

namespace UnityEngine.XR.Interaction.Toolkit
{
    public class HoverExitEvent : UnityEvent<HoverExitEventArgs> { }
}
