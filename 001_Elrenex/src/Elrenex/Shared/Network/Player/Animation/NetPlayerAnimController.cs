/*
 * Drives the desktop player animator on top of the shared base. Each forward network tick copies
 * the jump and flight flags from NetPlayerInputData into networked state. The base's speed and
 * locomotion passes then call back here to set Speed, IsJumping and IsGrounded.
 */
using Example.ExpertMovement;
using Fusion;
using Fusion.Addons.KCC;
using Elrenex.Shared.Network.Player.Ik;
using UnityEngine;

namespace Elrenex.Shared.Network.Player.Animation
{
    public class NetPlayerAnimController : NetPlayerAnimControllerBase
    {
        private readonly int _isGroundedHash = Animator.StringToHash("IsGrounded");
        private readonly int _jumpAnimHash = Animator.StringToHash("IsJumping");
        private readonly int _speedAnimHash = Animator.StringToHash("Speed");
        private readonly float _speedDampTime = 0.8f;


        protected override void FixedUpdateNetworkOverride()
        {
            if (GetInput(out NetPlayerInputData inputData))
            {
                if (Runner.IsForward)
                {
                    IsJumping = inputData.IsJumping;
                    IsFlying = inputData.IsFlying;
                }
            }
        }


        protected override void PlaySpeedAnimationByPlatform()
        {
            // A negative RealSpeed is clamped to zero, so the Speed parameter never drops below 0.
            float speed = _kccData.RealSpeed > 0 ? _kccData.RealSpeed : 0;
            // Damped over 0.8 s of network delta time, so a change from 0 to 4 eases in rather
            // than snapping.
            _playerAnim.SetFloat(_speedAnimHash, speed, _speedDampTime, Runner.DeltaTime);
        }

        protected override void PlayLocomotionAnimationByPlatform()
        {
            _playerAnim.SetBool(_jumpAnimHash, IsJumping);
            _playerAnim.SetBool(_isGroundedHash, _kccData.IsGrounded);
        }
    }
}
