/*
 * A component whose serialized inspector fields reference the hand joystick handle, both gesture
 * UIs, the input config and the character animator. It also holds lists for validation results,
 * errors and warnings.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Elrenex.Shared.Player.Input.VR.Validation
{
    /// <summary>
    /// Holds references to the hand gesture locomotion system components for validation.
    /// </summary>
    public class HandGestureSystemValidator : MonoBehaviour
    {
        [SerializeField] private HandJoystickLocomotionHandle handJoystickHandle;
        [SerializeField] private MoveArrowUI moveArrowUI;
        [SerializeField] private RotationArrowUI rotationArrowUI;
        [SerializeField] private HandGestureInputConfig gestureInputConfig;
        [SerializeField] private Animator characterAnimator;

        private List<string> validationResults = new List<string>();
        private List<string> errors = new List<string>();
        private List<string> warnings = new List<string>();
    }
}
