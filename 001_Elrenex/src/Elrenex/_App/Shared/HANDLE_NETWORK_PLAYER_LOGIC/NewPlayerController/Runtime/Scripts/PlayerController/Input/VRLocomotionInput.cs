/*
 * Each Tick reads the left-hand move and right-hand snap-turn actions from the assigned profiles
 * into a new snapshot. All other snapshot fields stay at their defaults.
 */
using UnityEngine;

namespace Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.NewPlayerController.Runtime.Scripts.PlayerController.Input
{
    /// <summary>
    /// VR controllers for the local player: the left stick moves, the right stick snap-turns.
    /// </summary>
    public class VRLocomotionInput : MonoBehaviour, ILocomotionInput
    {
        [SerializeField] private XRIPlayerActionProfiles actionProfiles;

        public LocomotionInputSnapshot Current { get; private set; }

        public void Tick()
        {
            if (actionProfiles == null)
            {
                // Missing profiles give an all-default snapshot rather than an error.
                Current = default;
                return;
            }

            // The snap-turn stick value goes into LookDelta raw, with no sensitivity applied.
            Current = new LocomotionInputSnapshot
            {
                MoveDirection = actionProfiles.XRILeftHandLocomotionMove.action.ReadValue<Vector2>(),
                LookDelta = actionProfiles.XRIRightHandLocomotionSnapTurn.action.ReadValue<Vector2>()
            };
        }
    }
}
