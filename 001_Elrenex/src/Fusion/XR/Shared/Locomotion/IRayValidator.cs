using UnityEngine;

namespace Fusion.XR.Shared.Locomotion
{
    /// <summary>
    /// To create a condition for a ray hit to be validated for teleportation in a <see cref="RayBeamer"/> .
    /// Add this script as a component on the same script as your <see cref="RayBeamer"/> play its role (exemples include <see cref="BoundariesLocomotionManager"/> or <see cref="TerrainLocomotionManager"/>)
    /// </summary>
    public interface IRayValidator
    {
        /// <summary>
        /// Allow you to validate (or not) a ray hit in a <see cref="RayBeamer"/>
        /// </summary>
        /// <param name="beamer"></param>
        /// <param name="hit"></param>
        void ValidateOnBeamerHit(RayBeamer beamer, RaycastHit hit);
    }
}
