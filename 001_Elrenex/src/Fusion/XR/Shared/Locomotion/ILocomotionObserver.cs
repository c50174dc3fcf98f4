using UnityEngine;

namespace Fusion.XR.Shared.Locomotion
{
    
    /// <summary>
    /// To get informations about <see cref="LocomotionController"/> and number of time the <see cref="XRRig"/> did move.
    /// <para>Usefull to handle specific gameplay when the Locomotion occur, like a trigger entry or handling FX</para>
    /// </summary>
    public interface ILocomotionObserver
    {
        
        /// <summary>
        /// The <see cref="XRRig"/> did moved (no fade).
        /// </summary>
        public void OnDidMove();
        /// <summary>
        /// The <see cref="XRRig"/> did moved (with fade finished).
        /// </summary>
        public void OnDidMoveFadeFinished();
       
        
    }
}
