/*
 * Locomotion input source exposing a Current snapshot and a Tick method.
 */
using UnityEngine;

namespace Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.NewPlayerController.Runtime.Scripts.PlayerController.Input
{
    public interface ILocomotionInput
    {
        LocomotionInputSnapshot Current { get; }

        void Tick();
    }
}
