/*
 * Player input contract exposing current, previous and accumulated XR input, a pose snapshot and a
 * render look delta, with reference, locomotion-state and activation setters.
 */
using Elrenex.Shared.Network.Player.Input;
using Elrenex_APP.Shared.Network.Player;
using UnityEngine;

namespace Elrenex.Shared.Network.Player
{
    public interface IPlayerInput
    {
        Vector2 RenderLookDelta { get; }

        XRInput CurrentInput { get; }
        XRInput PreviousInput { get; }
        XRInput AccumulatedInput { get; }
        PlayerPoseSnapshot CurrentPose { get; }

        void SetReferences(PlayerVisualize playerVisualize);
        void SetLocomotionState(bool isFly, bool isSwim); 
        
        void Activate(); 
        void Deactivate(); 
    }
}
