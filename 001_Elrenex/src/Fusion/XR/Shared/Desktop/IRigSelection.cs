using UnityEngine;
using UnityEngine.Events;

namespace Fusion.XR.Shared.Desktop
{
    /// <summary>
    /// An interface for <see cref="DesktopRigSelector"/> so that the <see cref="HotSwitchHardware"/> knows when to switch hardware.
    /// </summary>
    public interface IRigSelection
    {
        /// <summary>
        /// Getter only: callers add listeners to the returned event but cannot replace it.
        /// </summary>
        public UnityEvent OnSelectRig { get; }
        
        public bool IsRigSelected { get; }
        
        /// <summary>
        /// If the right <see cref="XRRig"/> is selected
        /// </summary>
        public bool IsVRRigSelected { get; }
    }

}
