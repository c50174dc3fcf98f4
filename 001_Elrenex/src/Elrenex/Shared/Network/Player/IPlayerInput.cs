using UnityEngine;

namespace Elrenex.Shared.Network.Player
{
    public interface IPlayerInput
    {
        Vector2 RenderLookDelta { get; }

        void SetReferences(PlayerVisualize playerVisualize);
        /// <summary>
        /// Both flags are passed in one call, so each call sets the whole locomotion state.
        /// </summary>
        void SetLocomotionState(bool isFlying, bool isSwimming); 
        
        void Activate(); 
        void Deactivate(); 
    }
}
