using UnityEngine;

namespace Fusion.XR.Shared.Desktop
{
    /// <summary>
    /// To get/set behaviour over raycast mouse from <see cref="DesktopMouseTeleportHover"/>
    /// </summary>
    public interface IMouseTeleportHover 
    {

        /// <summary>
        /// OnHoverHit receives the raycast hit. OnNoHover takes nothing because there is no hit.
        /// </summary>
        void OnHoverHit(RaycastHit hit);
        
        void OnNoHover();

    }
}
