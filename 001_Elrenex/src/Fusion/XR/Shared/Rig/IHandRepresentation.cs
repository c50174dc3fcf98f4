using UnityEngine;

namespace Fusion.XR.Shared.Rig
{
    /// <summary>
    /// Interface to get/set behaviour in the visual representation of hands.
    /// </summary>
    public interface IHandRepresentation 
    {
        void SetHandCommand(HandCommand command);
        GameObject gameObject { get; } // to facilitate the process in class not derived directely from MonoBehaviour
        void SetHandColor(Color color);
		void SetHandMaterial(Material material);
		void DisplayMesh(bool shouldDisplay);
		/// <summary>
		/// Read-only. The way to change display through this interface is DisplayMesh(bool).
		/// </summary>
		bool IsMeshDisplayed { get; }
    } 
}
