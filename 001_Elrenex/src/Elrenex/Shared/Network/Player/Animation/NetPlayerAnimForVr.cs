/*
 * VR animation driver: each forward tick copies jump, flight and per-hand trigger values from
 * InputData into networked properties. The base's locomotion pass then writes the four hand floats
 * to the Animator on every peer. Grip values are capped lower while the matching Grabber is
 * holding something. The speed hook is empty, so VR players get no Speed parameter.
 */
using Fusion;
using Elrenex.Features.Client.XR.Input;
using Elrenex.Shared.Network.Player.HandInteraction;
using UnityEngine;

namespace Elrenex.Shared.Network.Player.Animation
{
    public class NetPlayerAnimForVr : NetPlayerAnimControllerBase
    {
        private readonly int R_Select = Animator.StringToHash("R_Select");
        private readonly int R_Activate = Animator.StringToHash("R_Activate");

        private readonly int L_Select = Animator.StringToHash("L_Select");
        private readonly int L_Activate = Animator.StringToHash("L_Activate");

        [SerializeField] private Grabber _leftGrabber;
        [SerializeField] private Grabber _rightGrabber;

        /// <summary>
        /// Networked so remote peers animate each hand from the input holder's values.
        /// </summary>
        [Networked] private float R_ActivateValue { get; set; }
        [Networked] private float R_SelectValue { get; set; }

        [Networked] private float L_ActivateValue { get; set; }
        [Networked] private float L_SelectValue { get; set; }

        protected override void FixedUpdateNetworkOverride()
        {
            if (GetInput(out InputData inputData))
            {
                if (Runner.IsForward)
                {
                    IsJumping = inputData.IsJumping;
                    IsFlying = inputData.IsFlying;

                    L_ActivateValue = inputData.LeftGrabInfo.ActivateValue;
                    R_ActivateValue = inputData.RightGrabInfo.ActivateValue;
                    SetGrabValue(inputData.LeftGrabInfo.GrabValue, true);
                    SetGrabValue(inputData.RightGrabInfo.GrabValue, false);
                }
            }
        }

        protected override void PlaySpeedAnimationByPlatform()
        {
        }

        protected override void PlayLocomotionAnimationByPlatform()
        {
            // Writes select and activate for both hands.
            PlayLeftHandAnim();
        }

        private void PlayLeftHandAnim()
        {
            _playerAnim.SetFloat(R_Select, R_SelectValue);
            _playerAnim.SetFloat(R_Activate, R_ActivateValue);
            _playerAnim.SetFloat(L_Select, L_SelectValue);
            _playerAnim.SetFloat(L_Activate, L_ActivateValue);
        }

        private void SetGrabValue(float grabValue, bool isLeft)
        {
            // While grabbing, grip is capped at 0.76; otherwise it is capped at 1. For example, a
            // grab value of 0.9 becomes 0.76 while holding and stays 0.9 when not holding, and 1.2
            // becomes 1.
            float grabMaxValue = 0.76f;
            float value = grabValue;
            if (isLeft)
            {
                float gravLimitValue = _leftGrabber.IsGrabbing ? grabMaxValue : 1;
                if (value >= gravLimitValue)
                {
                    value = gravLimitValue;
                }
                L_SelectValue = value;
                return;
            }
            // The same cap for the right hand, stored in R_SelectValue.
            float rightGrab = _rightGrabber.IsGrabbing ? grabMaxValue : 1;
            if (value >= rightGrab)
            {
                value = rightGrab;
            }
            R_SelectValue = value;
        }
    }
}
