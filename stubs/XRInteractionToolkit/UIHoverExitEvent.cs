// Stand-in for the XR Interaction Toolkit's UIHoverExitEvent.
using UnityEngine.Events;
using UnityEngine.XR.Interaction.Toolkit.UI;

namespace UnityEngine.XR.Interaction.Toolkit
{
    public class UIHoverExitEvent : UnityEvent<UIHoverEventArgs> { }
}
