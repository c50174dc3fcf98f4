/*
 * Extends the animation contract with character states: swimming, flying, jumping, grounded,
 * crouching and two-axis movement values.
 */
using UnityEngine;

public interface ICharacterAnimator : IAnimatable
{
    void ControlSwimAnimation(bool isPlay);
    void ControlFlyAnimation(bool isPlay);
    void SetMovementAnimationParameters(float horizontal, float vertical);
    void PlayJumpAnimation(bool isJumping);
    void SetGrounded(bool isGrounded);
    void SetCrouch(bool isCrouch);
}
