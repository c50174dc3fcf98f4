using System.Collections;
using Fusion;
using RootMotion.FinalIK;
using Elrenex.Core.Log;
using Elrenex.Shared.Network.Player;
using UnityEngine;
using UnityEngine.XR;

/// <summary>
/// Extends CharacterAnimationController with local-player-specific animator
/// wiring. Responsibilities:
///
///  1. LOCOMOTION PARAMETERS
///     Every frame the state of LocalPlayerController (swimming, flying,
///     climbing, crouching, sprinting, move input, jump trigger) and the
///     CharacterController (grounded, vertical velocity) is read, smoothed and
///     written to the animator parameters of the base class.
///
///  2. PLATFORM AVATARMASK
///     The mask expected for the current platform (VR or desktop) is checked
///     at start and after each emote; a missing mask is reported as an error.
///     In VR, VRIK's step length follows walk/sprint.
///
///  3. EMOTES
///     Emote clips are loaded by name from Resources, put into the override
///     controller and played on the self action layer while IK is disabled.
/// </summary>
public class LocalPlayerAnimationController : CharacterAnimationController
{
    #region EDITOR

    [Header("References")]
    [SerializeField] private LocalPlayerController playerController;
  [SerializeField] private CharacterController characterController;

    [Header("Emoji")] [SerializeField] private AnimatorOverrideController _playerEmojiAnimOverride;

    [SerializeField] private RuntimeAnimatorController _playerAnimatorController;

    [Header("Avatar Masks – Platform")]
    [Tooltip("Desktop: full body driven by animation.")]
    [SerializeField] private AvatarMask _vrFullBodyMask;

    [Tooltip("VR: lower body only, upper body driven by VRIK.")]
    [SerializeField] private AvatarMask _vrAvatarMask;

    #endregion

    #region RUNTIME_VARIABLES

    /// <summary>
    /// The hash is of the full path, layer name plus state name, so it has to match the "Self
    /// Action Layer" name used in EnablePlayerIk and the state name in the controller.
    /// </summary>
    private readonly int EmojiAnimation = Animator.StringToHash("Self Action Layer.SelfActionAnimation");

    private Coroutine _playEmojiCoroutine;

    private VRIK _vrik;

    // Cached state from LocalPlayerController
    private bool _isSwimming;
    private bool _isFlying;
    private bool _isJumping;
    private bool _isCrouching;
    private bool _isSprinting;
    private bool _isClimbing;
    private bool _isVR;
    private float _vertical;
    private float _horizontal;

    // isGrounded state tracking (see GatherState())
    private bool _isGrounded = true;
    private bool _wasGrounded = true;

    // Separated from _isJumping to avoid re-trigger on each CharacterController bounce
    private bool _wasJumpLegSet;

    // ── TPP-style locomotion state ──
    private bool  _isStrafing;
    private bool  _useStrafeDirCompute;
    private float _smoothTurn;
    private float _yVelocity;
    private float _smoothYVelocity;
    private Vector3 _lastForward;
    private Vector3 _animMoveDir;
    private Vector3 _animMoveDirVelocity;
    #endregion

    protected override void Awake()
    {
        base.Awake();
        // VRIK exposes stepLengthMlp on its solver's locomotion. Used in VR to
        // drive sprint/walk by scaling ground-step distance.
        _vrik = GetComponent<VRIK>();
        // Seeding the last forward here makes the first turn delta zero instead of a jump from the
        // world axis.
        _lastForward = transform.forward;
    }

    private void Start()
    {
        // The platform is cached once for the per-frame paths, while ApplyAvatarMaskForPlatform
        // queries it again on each call.
        _isVR = PlayerPlatformDetector.IsVR();
        ApplyAvatarMaskForPlatform();
    }

    #region UPDATE

    private void Update()
    {
        GatherState();
        UpdateAnimation();
        UpdateAnimationMovementParameters();
    }

    #endregion

    #region PRIVATE_METHODS

    private void GatherState()
    {
        if (playerController == null) return;

        _isSwimming  = playerController.IsSwimming;
        _isFlying    = playerController.IsFlying;
        _isClimbing  = playerController.IsClimbing;
        // Crouch is forced off while swimming, flying or climbing, so the crouch pose never layers
        // over those states.
        _isCrouching = playerController.IsCrouching && !_isSwimming && !_isFlying && !_isClimbing;
        _isSprinting = playerController.IsSprinting;

        // Anim move direction + strafe source.
        ComputeAnimMoveDirection(playerController.MoveDirection,
            playerController.IsThirdPerson, playerController.IsAiming);

        // Grounded detection + jump onset.
        //   (a) Jump onset: IsJumpTriggered starts the jump state.
        //   (b) Landing: clears the jump state and the _wasJumpLegSet flag so the
        //       jump leg is picked only once per jump.
        bool isGrounded = characterController != null && characterController.isGrounded;

        // Jump onset: start jump pose
        if (playerController.IsJumpTriggered && !_isJumping)
        {
            // Jump state is latched here and only cleared on a landing transition, so holding the
            // trigger does not restart it mid-air.
            _isJumping = true;
        }

        // Grounded state machine.
        if (isGrounded || !_wasGrounded)
        {
            // Landing is the only grounded-to-true transition. It also re-arms _wasJumpLegSet so
            // the next jump picks a fresh leg.
            if (isGrounded && !_wasGrounded) // landed
            {
                _isJumping = false;
                _wasJumpLegSet = false;
            }
        }
        _wasGrounded = isGrounded;
        _isGrounded = isGrounded;

        _yVelocity = characterController != null ? characterController.velocity.y : 0f;
        // The factor is 10 * deltaTime, for example about 0.167 at 60 fps, so the blended vertical
        // velocity settles within a few frames instead of jittering with CharacterController
        // bounces.
        _smoothYVelocity = Mathf.Lerp(_smoothYVelocity, _yVelocity, Time.deltaTime * 10f);
    }

    /// <summary>
    /// Mirrors TPP UpdateAnimMoveDirection. Smooths move input through _animMoveDir
    /// and decides _isStrafing + _useStrafeDirCompute based on TPP/FPP+aim. Climb
    /// short-circuits to a raw smoothed climb vector.
    /// </summary>
    private void ComputeAnimMoveDirection(Vector2 rawInput, bool isThirdPerson, bool isAiming)
    {
        // TPP=false, FPP+aim=true: matches TPP useStrafeDirectionCompute exactly.
        // FPP idle turns in place; FPP walking strafes in camera-forward-relative
        // direction (FPP-left anim triggers when player presses A, even though body
        // faces camera forward).
        bool prevStrafing    = _isStrafing;
        bool prevStrafeComp  = _useStrafeDirCompute;

        // First person always strafes. Strafe-direction compute is also on in third person while
        // aiming.
        _isStrafing          = !isThirdPerson;
        _useStrafeDirCompute = !isThirdPerson || isAiming;

        // Reset smoothing state on mode change so we don't carry over from
        // the previous mode for one frame.
        if (_isStrafing != prevStrafing || _useStrafeDirCompute != prevStrafeComp)
        {
            // Without this reset the turn and SmoothDamp velocity from the previous mode would
            // leak into the first frame after switching.
            _lastForward  = transform.forward;
            _smoothTurn   = 0f;
            _animMoveDirVelocity = Vector3.zero;
        }

        if (_isClimbing)
        {
            // Climbing uses the raw input without walk or sprint speed scaling, so blend values
            // stay within -1..1 of the stick.
            Vector3 climbTarget = new Vector3(rawInput.x, 0f, rawInput.y);
            _animMoveDir = Vector3.SmoothDamp(_animMoveDir, climbTarget, ref _animMoveDirVelocity,
                _smoothAccelerationTime);
            _horizontal = _animMoveDir.x;
            _vertical   = _animMoveDir.z;
            return;
        }

        // With the defaults, walk gives 0.5 and sprint gives 1 × 1 = 1. The sprint value is not
        // multiplied by the walk speed here.
        float moveSpeed = _isSprinting ? _sprintAnimSpeedMlp : _walkAnimSpeed;

        // Target before smoothing
        Vector3 animMoveTarget;
        if (!_useStrafeDirCompute)
        {
            // Idle in place — only forward-back anims, no turn/strafe.
            float fwdTarget = rawInput.magnitude > 0.01f ? moveSpeed : 0f;
            animMoveTarget = new Vector3(0f, 0f, fwdTarget);
        }
        else
        {
            // Strafe: X = horizontal input, Z = vertical input (no TransformDirection
            // to camera — body and camera share forward in FPP+aim).
            Vector2 norm = rawInput.magnitude > 0.01f ? rawInput.normalized : Vector2.zero;
            // The input is normalised, so diagonal input yields the same speed as straight input,
            // for example (0.7, 0.7) maps to about (0.71, 0.71) × moveSpeed.
            animMoveTarget = new Vector3(norm.x * moveSpeed, 0f, norm.y * moveSpeed);
        }

        // Primary smoothing — SmoothDamp gives natural S-curve.
        _animMoveDir = Vector3.SmoothDamp(_animMoveDir, animMoveTarget, ref _animMoveDirVelocity,
            _smoothAccelerationTime);
        // Linear approach on top of SmoothDamp.
        _animMoveDir = Vector3.MoveTowards(_animMoveDir, animMoveTarget,
            Time.deltaTime * _linearAccelerationSpeed);

        _horizontal = _animMoveDir.x;
        _vertical   = _animMoveDir.z;
    }

    private void UpdateAnimationMovementParameters()
    {
        SetMovementAnimationParameters(_horizontal, _vertical);
        SetForward(_vertical);
        SetRight(_horizontal);
        SetIsStrafing(_isStrafing);
        ComputeAndSetTurn();
    }

    /// <summary>
    /// Mirrors TPP UpdateAnimTurn. Per-frame angular delta of body forward,
    /// scaled by sensitivity (TPP 0.2 normal, FPP 0.02 strafe-dir-compute).
    /// </summary>
    private void ComputeAndSetTurn()
    {
        // The signed angle is in degrees, -180..180 around world up. Positive means a clockwise
        // turn seen from above.
        float angleDiff  = Vector3.SignedAngle(_lastForward, transform.forward, Vector3.up);
        _lastForward     = transform.forward;

        float sensitivity = _useStrafeDirCompute ? _turnSensitivityFPP : _turnSensitivity;
        // For example, 2° in 0.02 s is 100°/s. In third person 100 × 0.2 × 0.01 = 0.2 turn, and in
        // first person 100 × 0.02 × 0.01 = 0.02. The deltaTime check avoids dividing by zero on
        // paused frames.
        float turnTarget  = Time.deltaTime > 0f
            ? Mathf.Clamp(angleDiff / Time.deltaTime * sensitivity * 0.01f, -1f, 1f)
            : 0f;
        _smoothTurn = Mathf.Lerp(_smoothTurn, turnTarget, Time.deltaTime * _turnSpeed);
        SetTurn(_smoothTurn);
    }

    private void UpdateAnimation()
    {
        // Flight animation
        ControlFlyAnimation(_isFlying);

        // Swimming animator state
        ControlSwimAnimation(_isSwimming);

        // Climbing animator state
        SetClimb(_isClimbing);

        // VRIK ground-step distance follows sprint/walk.
        if (_isVR && _vrik != null && _vrik.solver != null)
        {
            // This is written every frame in VR, so Inspector edits to the VRIK step length are
            // overridden while running.
            _vrik.solver.locomotion.stepLengthMlp =
                    _isSprinting ? _sprintStepLengthMlp
                        : _walkStepLengthMlp;
        }

        // Desktop animator parameters
        if (!_isVR)
        {
            // Climbing pins the grounded pose and zero jump velocity, and skips the jump-leg
            // selection.
            if (_isClimbing)
            {
                SetCrouch(false);
                SetGrounded(true);
                SetJumpVelocity(0f);
                return;
            }
            
            SetCrouch(_isCrouching);
            if (_isJumping && !_wasJumpLegSet)
            {
                // The leg comes from the base layer run-cycle phase. For example, normalizedTime
                // 1.4 + offset 0.2 = 1.6, which wraps to 0.6, giving leg sign -1, scaled by
                // forward speed.
                float runCyclePercent = Mathf.Repeat(animator.GetCurrentAnimatorStateInfo(0).normalizedTime + _runCycleLegOffset, 1f);
                float oldJumpLeg = (runCyclePercent < 0.5f ? 1 : -1) * Mathf.Clamp(_vertical, -1, 1);
                SetJumpLeg(oldJumpLeg);
                // Set once per jump, so later airborne frames keep the leg chosen at takeoff.
                _wasJumpLegSet = true;
            }
            SetGrounded(_isGrounded);
            if (!_isGrounded)
            {
                SetJumpVelocity(_smoothYVelocity);
                return;
            }
        }
        else
        {
            // VR never feeds jump or crouch to the animator, because the lower body is driven as
            // grounded and VRIK handles steps.
            SetCrouch(false);
            SetGrounded(true);
            SetJumpVelocity(0f);
            _wasJumpLegSet = false;
        }
    }

    #endregion

    #region PLATFORM_MASK

    /// <summary>
    /// Reads current platform (VR vs desktop) and checks that the matching avatar
    /// mask is assigned. Called from Start and after an emote animation finishes.
    /// </summary>
    public void ApplyAvatarMaskForPlatform()
    {
        if (animator == null) return;
        
        bool isVR       = PlayerPlatformDetector.IsVR();
        AvatarMask mask = isVR ? _vrAvatarMask : _vrFullBodyMask;
        if (mask == null)
        {
            LogHelper.LogError($"[LocalAnimCtrl] AvatarMask null for {(isVR ? "VR" : "Desktop")}. Assign mask in Inspector.", gameObject);
        }
    }

    #endregion

    #region EMOJI_ANIMATION
    public void ShowEmojiAnimation(string emojiAnimationName)
    {
        PlayAnimationEmojiByName(emojiAnimationName);
    }

    private void PlayAnimationEmojiByName(string syncEmojiAnimationName)
    {
        var emojiAnimClip = GetEmojiAnimByName(syncEmojiAnimationName);
        if (emojiAnimClip != null)
        {
            // The key must be the name of the placeholder clip in the override controller's base.
            // The emote replaces it for the Self Action state.
            _playerEmojiAnimOverride["F_Standing_Idle_001"] = emojiAnimClip;
            // Swapping the runtime controller resets animator state, which is why the original
            // controller is restored after the emote.
            animator.runtimeAnimatorController = _playerEmojiAnimOverride;
        }
        else
        {
            LogHelper.LogError($"Not found animation name [{syncEmojiAnimationName}]", gameObject);
            return;
        }

        // The field holds only the most recently started emote coroutine.
        if (_playEmojiCoroutine != null) StopCoroutine(_playEmojiCoroutine);
        _playEmojiCoroutine = StartCoroutine(PlayerEmojiAnimation(emojiAnimClip.length, () =>
        {
            // The base controller is restored before the mask check so the check runs against the
            // normal setup.
            animator.runtimeAnimatorController = _playerAnimatorController;
            ApplyAvatarMaskForPlatform();
            StopCoroutine(_playEmojiCoroutine);
        }));
    }

    private IEnumerator PlayerEmojiAnimation(float emojiAnimLength, System.Action onAnimationFinished)
    {
        EnablePlayerIk(false);
        animator.Play(EmojiAnimation);
        // Playback waits 0.3 s beyond the clip length. The loop exits only once the remaining time
        // goes below zero, so it can run one frame longer than that.
        float remainingTime = emojiAnimLength + 0.3f;
        while (remainingTime >= 0)
        {
            remainingTime -= Time.deltaTime;
            yield return null;
        }

        EnablePlayerIk(true);
        onAnimationFinished?.Invoke();
    }

    private void EnablePlayerIk(bool isEnable)
    {
        // The weights are inverted. While IK is off, the Self Action Layer is at full weight, and
        // it drops to 0 when IK comes back.
        animator.SetLayerWeight(animator.GetLayerIndex("Self Action Layer"), isEnable ? 0 : 1);
        if (!_isVR) return;
        // IK weight is toggled only in VR. On desktop, only the layer weight changes.
        if (animator.TryGetComponent(out VRIK vrIk)) vrIk.solver.IKPositionWeight = isEnable ? 1 : 0;
        else LogHelper.LogError("Not found VRIK to set emoji!!!", gameObject);
    }

    private AnimationClip GetEmojiAnimByName(string nameAnim)
    {
        // The name is a path relative to a Resources folder. If nothing is found the result is
        // null, and the caller logs an error and skips playback.
        return Resources.Load<AnimationClip>(nameAnim);
    }

    #endregion

    #region VRIK_LOCOMOTION
    [Header("VRIK Locomotion – Sprint")]
    [Tooltip("stepLengthMlp for walk (default).")]
    [SerializeField] private float _walkStepLengthMlp = 1f;
    [Tooltip("stepLengthMlp for sprint (Shift).")]
    [SerializeField] private float _sprintStepLengthMlp = 3f;

    [Header("Locomotion Animation Smoothing")]
    [Tooltip("SmoothDamp time for animation blend (matches CharacterThirdPerson.smoothAccelerationTime).")]
    [SerializeField] private float _smoothAccelerationTime = 0.15f;
    [Tooltip("Max speed of linear approach per second on top of SmoothDamp.")]
    [SerializeField] private float _linearAccelerationSpeed = 3f;
    [Tooltip("Animator V value at walk speed (1 = walk, 2 = sprint for most blend trees).")]
    [SerializeField] private float _walkAnimSpeed = 0.5f;
    [Tooltip("Multiplier applied to _walkAnimSpeed while sprinting.")]
    [SerializeField] private float _sprintAnimSpeedMlp = 1f;

    [Header("Turn Animation – CharacterThirdPerson style")]
    [Tooltip("Scales raw angular delta in TPP (body turns toward move dir). Lower = less sensitive.")]
    [SerializeField] private float _turnSensitivity = 0.2f;
    [Tooltip("Scales raw angular delta in FPP (body tracks mouse). Mouse delta/dt is much larger than body rotation delta so this needs to be much smaller than TPP sensitivity.")]
    [SerializeField] private float _turnSensitivityFPP = 0.02f;
    [Tooltip("Smoothing speed of the Turn blend parameter.")]
    [SerializeField] private float _turnSpeed = 5f;

    [Header("Jump Animation – CharacterThirdPerson style")]
    [Tooltip("Phase offset in the run cycle used to pick the correct jump leg.")]
    [SerializeField] private float _runCycleLegOffset = 0.2f;

    #endregion
}
