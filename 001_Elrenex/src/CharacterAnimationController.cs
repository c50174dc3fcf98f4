/*
 * Maps character movement and state onto animator parameters. Each public setter forwards one
 * value to SetAnimationBool or SetAnimationFloat from AnimationControllerBase, keyed by a hash
 * computed once per type rather than by name on every call. Movement, turn and jump floats mostly
 * pass dampTime, and booleans are written as given. Every setter is virtual, so a concrete
 * subclass can replace any one of them.
 */
using UnityEngine;

public abstract class CharacterAnimationController : AnimationControllerBase, ICharacterAnimator, IAnimatable
{
    // Hashed animator parameter names — avoid per-frame string lookups
    private static readonly int VerticalHash = Animator.StringToHash("Vertical");
    private static readonly int HorizontalHash = Animator.StringToHash("Horizontal");
    private static readonly int TurnHash = Animator.StringToHash("Turn");
    private static readonly int RightHash = Animator.StringToHash("Right");
    private static readonly int ForwardHash = Animator.StringToHash("Forward");
    private static readonly int IsSwimmingHash = Animator.StringToHash("Swim");
    private static readonly int IsFlyingHash = Animator.StringToHash("Fly");
    private static readonly int IsJumpingHash = Animator.StringToHash("Jump");
    private static readonly int IsJumpingLegHash = Animator.StringToHash("JumpLeg");
    private static readonly int IsGroundedHash = Animator.StringToHash("OnGround");
    private static readonly int IsCrouchHash = Animator.StringToHash("Crouch");
    private static readonly int IsStrafing = Animator.StringToHash("IsStrafing");
    private static readonly int IsClimb = Animator.StringToHash("Climb");

    /// <summary>
    /// Damping time passed with every smoothed float write. SetJumpVelocity and SetJumpLeg pass 0
    /// instead.
    /// </summary>
    [SerializeField] private float dampTime = 0.2f;

    #region SERVER

    public virtual void ControlSwimAnimation(bool isSwimming)
    {
        SetAnimationBool(IsSwimmingHash, isSwimming);
    }

    public virtual void ControlFlyAnimation(bool isFlying)
    {
        SetAnimationBool(IsFlyingHash, isFlying);
    }

    public virtual void SetMovementAnimationParameters(float horizontal, float vertical)
    {
        SetAnimationFloat(VerticalHash, vertical, dampTime);
        SetAnimationFloat(HorizontalHash, horizontal, dampTime);
    }

    public virtual void PlayJumpAnimation(bool isJumping)
    {
        // Turns the flag into 1 or 0 on the Jump float, damped by dampTime.
        SetAnimationFloat(IsJumpingHash, isJumping ? 1 : 0, dampTime);
    }

    //Called by an Animation Event.
    public virtual void StopJumpAnimation()
    {
        SetAnimationFloat(IsJumpingHash, 0, dampTime);
    }

    public virtual void SetJumpVelocity(float yVelocity)
    {
        // Writes the same Jump parameter as PlayJumpAnimation and StopJumpAnimation, but with the
        // raw vertical velocity and a damping time of 0 rather than a 0/1 value.
        SetAnimationFloat(IsJumpingHash, yVelocity,0);
    }

    public virtual void SetJumpLeg(float leg)
    {
        // Also written undamped, with damping time 0.
        SetAnimationFloat(IsJumpingLegHash, leg,0);
    }

    public virtual void SetTurn(float angle)
    {
        SetAnimationFloat(TurnHash, angle, dampTime);
    }

    public virtual void SetForward(float forward)
    {
        SetAnimationFloat(ForwardHash, forward, dampTime);
    }

    public virtual void SetRight(float right)
    {
        SetAnimationFloat(RightHash, right, dampTime);
    }

    public virtual void SetIsStrafing(bool isStrafing)
    {
        SetAnimationBool(IsStrafing,  isStrafing);
    }
    
    public virtual void SetGrounded(bool isGrounded)
    {
        SetAnimationBool(IsGroundedHash, isGrounded);
    }

    public virtual void SetCrouch(bool isCrouch)
    {
        SetAnimationBool(IsCrouchHash, isCrouch);
    }

    public virtual void SetClimb(bool isClimb)
    {
        SetAnimationBool(IsClimb,  isClimb);
    }

    public virtual void SetLocomotionSpeed(float speed) {}

    public virtual void SetLandingSpeed(float currentSpeed) {}
    #endregion
}
