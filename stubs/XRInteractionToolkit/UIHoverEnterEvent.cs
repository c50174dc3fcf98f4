// Stand-in for the XR Interaction Toolkit's UIHoverEnterEvent.
using UnityEngine.Events;
using UnityEngine.XR.Interaction.Toolkit.UI;

namespace UnityEngine.XR.Interaction.Toolkit
{
    public class UIHoverEnterEvent : UnityEvent<UIHoverEventArgs> { }
}
