using Elrenex.QuickOutline.Scripts;
using UnityEngine;

namespace Elrenex.Shared.Network.Player
{
    /// <summary>
    /// The VR counterpart of DesktopGrabAttach on a grabbable room object: it holds the object's outline, which the
    /// grabbable component hands in when it sets the object up.
    /// </summary>
    public class XRGrabAttach : MonoBehaviour
    {
        [Header("Outline")]
        [SerializeField] private OutlineCustom outline;
    }
}
