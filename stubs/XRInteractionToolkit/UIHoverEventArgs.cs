// Stand-in for the XR Interaction Toolkit's UIHoverEventArgs (UnityEngine.XR.Interaction.Toolkit.UI).
namespace UnityEngine.XR.Interaction.Toolkit.UI
{
    public class UIHoverEventArgs
    {
        public GameObject uiObject { get; set; }
    }
}
