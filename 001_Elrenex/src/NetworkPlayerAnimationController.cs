/*
 * Turns replicated movement and state flags into animation for a networked player. On each forward
 * tick, the input-authority owner copies XR input into networked properties in FixedUpdateNetwork,
 * detecting jump presses and landings from the previous tick's values. Render, and the tick on a
 * server that is not a player, call UpdateAnimation and then UpdateAnimationMovementParameters.
 * These push the state flags, the smoothed blend values and turn values to
 * CharacterAnimationController and VRIK. Emoji playback goes by RPC from the owner to all peers:
 * it swaps in an override controller, plays a clip on the self action layer, and restores the base
 * controller after the clip's length plus a margin.
 */
using Fusion;
using RootMotion.FinalIK;
using Elrenex.Core.Log;
using Elrenex.Shared.Network.Player;
using Elrenex.Shared.Network.Player.Input;
using System;
using System.Collections;
using UnityEngine;

public partial class NetworkPlayerAnimationController : NetworkBehaviour
{
    // ── Unity Inspector references ──────────────────────────────────────────
    [SerializeField] private Animator _playerAnimator;
    /// <summary>
    /// Only swapped in as the Animator's controller while an emoji plays, with its
    /// "F_Standing_Idle_001" slot replaced by the requested clip.
    /// </summary>
    [SerializeField] private AnimatorOverrideController _playerEmojiAnimOverride;
    /// <summary>
    /// Put back on the Animator by the emoji coroutine's completion callback.
    /// </summary>
    [SerializeField] private RuntimeAnimatorController _playerAnimatorController;

    /// <summary>
    /// ComputeAndSetTurn measures yaw against this; it is reset to the current forward when strafe
    /// mode flips, so the switch does not read as a turn.
    /// </summary>
    private Vector3 _lastForward;
    private Vector3 _animMoveDir;
    /// <summary>
    /// SmoothDamp velocity state for _animMoveDir; it must persist between frames and is zeroed
    /// when the mode changes.
    /// </summary>
    private Vector3 _animMoveDirVelocity;

    /// <summary>
    /// ApplyAvatarMaskForPlatform uses _vrFullBodyMask on desktop and _vrAvatarMask in VR.
    /// </summary>
    [Header("Avatar Masks – Platform")]
    [Tooltip("Desktop: full body driven by animation.")]
    [SerializeField] private AvatarMask _vrFullBodyMask;
    [Tooltip("VR: lower body only, upper body driven by VRIK.")]
    [SerializeField] private AvatarMask _vrAvatarMask;

    [Header("VRIK Locomotion – Sprint")]
    [SerializeField] private float _walkStepLengthMlp   = 1f;
    /// <summary>
    /// Written to VRIK locomotion stepLengthMlp on every UpdateAnimation while IsSprinting, with
    /// the walk value used otherwise.
    /// </summary>
    [SerializeField] private float _sprintStepLengthMlp = 3f;

    [Header("Locomotion Animation Smoothing")]
    [Tooltip("SmoothDamp time for animation blend (matches CharacterThirdPerson.smoothAccelerationTime).")]
    [SerializeField] private float _smoothAccelerationTime = 0.15f;
    [Tooltip("Max speed of linear approach per second on top of SmoothDamp.")]
    [SerializeField] private float _linearAccelerationSpeed = 3f;
    [Tooltip("Animator V value at walk speed.")]
    [SerializeField] private float _walkAnimSpeed = 0.5f;
    [Tooltip("Multiplier applied to _walkAnimSpeed while sprinting.")]
    [SerializeField] private float _sprintAnimSpeedMlp = 1f;

    [Header("Turn Animation")]
    [Tooltip("Scales raw angular delta in TPP.")]
    [SerializeField] private float _turnSensitivity = 0.2f;
    [Tooltip("Smoothing speed of the Turn blend parameter.")]
    [SerializeField] private float _turnSpeed = 5f;

    [Header("Jump Animation")]
    [Tooltip("Phase offset in run cycle used to pick the correct jump leg.")]
    [SerializeField] private float _runCycleLegOffset = 0.2f;
    // ────────────────────────────────────────────────────────────────────────

    // ── Networked state ────────────────────────────────────────────────────
    [Networked] public NetworkBool IsSwimming    { get; set; }
    [Networked] public NetworkBool IsFlying      { get; set; }
    /// <summary>
    /// Starts true; a jump can only start while this is true, and its change to true ends a jump.
    /// </summary>
    [Networked] public NetworkBool IsGrounded    { get; set; } = true;
    [Networked] public NetworkBool IsCrouching   { get; set; }
    [Networked] public NetworkBool IsSprinting   { get; set; }
    [Networked] public NetworkBool IsOwnerVR     { get; set; }
    [Networked] public NetworkBool IsThirdPerson { get; set; }
    [Networked] public NetworkBool IsAiming      { get; set; }
    [Networked] public NetworkBool IsJumping     { get; set; }
    /// <summary>
    /// Only the raw stick value is replicated; each peer smooths it locally in
    /// ComputeAnimMoveDirection.
    /// </summary>
    [Networked] public Vector2     RawMoveDirection { get; set; }
    /// <summary>
    /// Smoothed locally into _smoothYVelocity before it reaches the animator.
    /// </summary>
    [Networked] public float JumpVelocityY { get; set; }
    // ──────────────────────────────────────────────────────────────────────────

    // Jump input edge detection (owner only, not synced)
    private bool _wasJumpInputPressed = false;
    /// <summary>
    /// Owner-side IsGrounded from the previous forward tick, used to spot landing.
    /// </summary>
    private bool _wasGrounded = true;

    // Animation parameter cache
    private float _horizontal;
    private float _vertical;
    /// <summary>
    /// True in first person, where movement is animated as strafing.
    /// </summary>
    private bool  _isStrafing;
    /// <summary>
    /// True in first person or while aiming; selects the 2D strafe target over the forward-only
    /// blend.
    /// </summary>
    private bool  _useStrafeDirCompute;
    private float  _smoothTurn;
    private float  _smoothYVelocity;
    /// <summary>
    /// Latched once a jump leg is chosen, so the leg is picked once per airborne phase; cleared on
    /// the landing edge.
    /// </summary>
    private bool   _wasJumpLegSet;
    /// <summary>
    /// Grounded state from the previous animation update, kept apart from the owner's tick-side
    /// _wasGrounded.
    /// </summary>
    private bool   _wasGroundedRender = true;

    private CharacterAnimationController _animator;
    private VRIK _vrik;
    /// <summary>
    /// Lets a new emoji stop the one already playing.
    /// </summary>
    private Coroutine _playEmojiCoroutine;
    /// <summary>
    /// Hash of the full state path on "Self Action Layer", passed to Animator.Play.
    /// </summary>
    private readonly int EmojiAnimation = Animator.StringToHash("Self Action Layer.SelfActionAnimation");

    // ------------------------------------------------------------------
    //  Unity lifecycle
    // ------------------------------------------------------------------

    public void Awake()
    {
        // Either component may be absent; Render and the server tick skip animation without
        // _animator, and VRIK is null-checked before use.
        _animator = GetComponent<CharacterAnimationController>();
        _vrik     = GetComponent<VRIK>();
        _lastForward = transform.forward;
    }

    public override void Spawned()
    {
        // Only the owner knows its own platform, so it reports it to the state authority.
        if (HasInputAuthority)
        {
            RPC_SetOwnerVR(PlayerPlatformDetector.IsVR());
            ApplyAvatarMaskForPlatform();
        }
    }

    [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
    private void RPC_SetOwnerVR(NetworkBool isVR)
    {
        // Every peer reads this to choose the VR or desktop branch in UpdateAnimation.
        IsOwnerVR = isVR;
    }

    // ------------------------------------------------------------------
    //  Fusion tick – shared authority logic + owner animation
    // ------------------------------------------------------------------

    public override void FixedUpdateNetwork()
    {
        // Owner: write XR input → networked state.
        if (GetInput(out XRInput input) && Runner.IsForward)
        {
            IsSwimming       = input.IsSwimming;
            IsFlying         = input.IsFlying;
            // Reads IsSwimming and IsFlying just written, so crouch is dropped in the same tick
            // that swimming or flying begins.
            IsCrouching      = input.IsCrouching && !IsSwimming && !IsFlying;
            IsSprinting      = input.IsSprinting;
            IsThirdPerson    = input.IsThirdPerson;
            IsAiming         = input.IsAiming;
            RawMoveDirection = input.MoveDirection;

            // Jump: set on the rising edge of the input while grounded; cleared on release or on landing.
            bool currentJumpPressed = input.IsJumping;
            // Holding jump across ticks sets IsJumping only on the first pressed tick, and only if
            // grounded then.
            if (currentJumpPressed && !_wasJumpInputPressed && IsGrounded)
            {
                IsJumping = true;
            }
            else if (!currentJumpPressed && _wasJumpInputPressed)
            {
                // Jump released, clear jump state
                IsJumping = false;
            }
            if (IsGrounded || !_wasGrounded)
            {
                // Landing edge: clears the jump even while the button is still held.
                if (IsGrounded && !_wasGrounded)
                {
                    // Landed, clear jump state
                    IsJumping = false;
                }
            }
            // Stored after the comparisons so the next forward tick compares against this tick;
            // resimulated ticks never touch these.
            _wasJumpInputPressed = currentJumpPressed;
            _wasGrounded = IsGrounded;
        }

        // Server: smooth jump velocity for stability
        if (Runner.IsServer && !Runner.IsPlayer && _animator != null)
        {
            // Uses the tick delta; at a 60 Hz tick each step closes one sixth of the gap to
            // JumpVelocityY.
            _smoothYVelocity = Mathf.Lerp(_smoothYVelocity, JumpVelocityY, Runner.DeltaTime * 10f);
            UpdateAnimation();
            UpdateAnimationMovementParameters();
        }
    }

    // ------------------------------------------------------------------
    //  Render – also drive animators (so all clients see remote animation)
    // ------------------------------------------------------------------

    public override void Render()
    {
        if (_animator == null) return;
        // Lerp clamps its factor to 1, so below 10 fps the value snaps straight to JumpVelocityY.
        _smoothYVelocity = Mathf.Lerp(_smoothYVelocity, JumpVelocityY, Time.deltaTime * 10f);
        UpdateAnimation();
        UpdateAnimationMovementParameters();
    }

    // ------------------------------------------------------------------
    //  Animation update (runs on both owner and remote proxies)
    // ------------------------------------------------------------------

    private void UpdateAnimation()
    {
        _animator.ControlFlyAnimation(IsFlying);
        _animator.ControlSwimAnimation(IsSwimming);

        // VRIK.stepLengthMlp is the system-level footstep sync.
        // Sprint boosts it so feet keep up; walk keeps default.
        if (_vrik != null && _vrik.solver != null)
            _vrik.solver.locomotion.stepLengthMlp = IsSprinting ? _sprintStepLengthMlp : _walkStepLengthMlp;

        // Desktop owners get crouch, jump leg and airborne velocity; VR owners are held grounded
        // because VRIK drives the body.
        if (!IsOwnerVR)
        {
            _animator.SetCrouch(IsCrouching);
            if (IsJumping && !_wasJumpLegSet)
            {
                // Example: normalizedTime 3.4 + 0.2 = 3.6 wraps to 0.6, giving -1, which is then
                // scaled by the forward blend; a zero _vertical yields leg 0.
                float runPhase = Mathf.Repeat(_playerAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime + _runCycleLegOffset, 1f);
                float speedSign = Mathf.Clamp(_vertical, -1f, 1f);
                _animator.SetJumpLeg((runPhase < 0.5f ? 1f : -1f) * speedSign);
                _wasJumpLegSet = true;
            }
            bool grounded = IsGrounded;
            // The latch is released only on the landing edge, allowing the next jump to choose
            // again.
            if (grounded && !_wasGroundedRender) _wasJumpLegSet = false;
            _wasGroundedRender = grounded;
            _animator.SetGrounded(grounded);
            if (!grounded)
            {
                // Velocity is only sent while airborne; the last value stays on the animator after
                // landing.
                _animator.SetJumpVelocity(_smoothYVelocity);
            }
        }
        else
        {
            // VR: no crouch animation, always grounded
            _animator.SetCrouch(false);
            _animator.SetGrounded(true);
            _animator.SetJumpVelocity(0f);
            // Cleared so a later desktop jump chooses its leg afresh.
            _wasJumpLegSet = false;

        }
    }

    private void UpdateAnimationMovementParameters()
    {
        // Fills _horizontal and _vertical, which the following calls depend on.
        ComputeAnimMoveDirection(RawMoveDirection, IsThirdPerson, IsAiming);
        // SetMovementAnimationParameters before SetForward/SetRight so the animator starts
        // transitioning toward idle in the same frame HasMoveInput becomes false.
        _animator.SetMovementAnimationParameters(_horizontal, _vertical);
        _animator.SetForward(_vertical);
        _animator.SetRight(_horizontal);
        _animator.SetIsStrafing(_isStrafing);
        ComputeAndSetTurn();
    }

    /// <summary>
    /// Moves the cached animation direction toward the input target (SmoothDamp + linear blend).
    /// </summary>
    private void ComputeAnimMoveDirection(Vector2 rawInput, bool isThirdPerson, bool isAiming)
    {
        bool wasStrafing              = _isStrafing;
        bool wasUseStrafeDirCompute   = _useStrafeDirCompute;
        // Third person without aiming uses the forward-only blend; third person with aiming uses
        // the 2D target while _isStrafing stays false.
        _isStrafing            = !isThirdPerson;
        _useStrafeDirCompute   = !isThirdPerson || isAiming;

        // Resetting on a mode change keeps the old smoothing velocity and forward from leaking a
        // jolt or a false turn into the new mode.
        if (_isStrafing != wasStrafing || _useStrafeDirCompute != wasUseStrafeDirCompute)
        {
            _lastForward = transform.forward;
            _smoothTurn  = 0f;
            _animMoveDirVelocity = Vector3.zero;
        }

        float speed = IsSprinting ? _sprintAnimSpeedMlp : _walkAnimSpeed;

        Vector3 target;
        if (!_useStrafeDirCompute)
        {
            // Blend mode: forward axis only
            float mag = rawInput.magnitude > 0.01f ? speed : 0f;
            target = new Vector3(0f, 0f, mag);
        }
        else
        {
            // Strafe mode: full 2D analog direction
            Vector2 dir = rawInput.magnitude > 0.01f ? rawInput.normalized : Vector2.zero;
            target = new Vector3(dir.x * speed, 0f, dir.y * speed);
        }

        _animMoveDir = Vector3.SmoothDamp(_animMoveDir, target, ref _animMoveDirVelocity, _smoothAccelerationTime);
        // MoveTowards after SmoothDamp adds a linear approach, so the blend reaches the target
        // instead of only easing toward it.
        _animMoveDir = Vector3.MoveTowards(_animMoveDir, target, Time.deltaTime * _linearAccelerationSpeed);

        _horizontal = _animMoveDir.x;
        _vertical   = _animMoveDir.z;
    }

    private void ComputeAndSetTurn()
    {
        Vector3 cur = transform.forward;
        // Signed yaw in degrees about world up between the previous and the current forward.
        float angle = Vector3.SignedAngle(_lastForward, cur, Vector3.up);
        _lastForward = cur;

        // A zero deltaTime, such as when paused, would divide by zero, so the target is 0 then.
        float turnTarget = Time.deltaTime > 0f
            ? Mathf.Clamp(angle / Time.deltaTime * _turnSensitivity * 0.01f, -1f, 1f)
            : 0f;
        _smoothTurn = Mathf.Lerp(_smoothTurn, turnTarget, Time.deltaTime * _turnSpeed);
        _animator.SetTurn(_smoothTurn);
    }

    public void ApplyAvatarMaskForPlatform()
    {
        // Checks the local platform rather than IsOwnerVR, so it reflects the machine it runs on.
        if (_playerAnimator == null) return;
        bool isVr = PlayerPlatformDetector.IsVR();
        var mask = isVr ? _vrAvatarMask : _vrFullBodyMask;
        if (mask == null)
            LogHelper.LogError($"[NetworkAnimCtrl] AvatarMask null for {(isVr ? "VR" : "Desktop")}. Assign in Inspector.", gameObject);

    }

    /// <summary>
    /// InvokeLocal makes the sending owner play the emoji as well as every remote peer.
    /// </summary>
    [Rpc(RpcSources.InputAuthority, RpcTargets.All, InvokeLocal = true)]
    public void RPC_ShowEmojiAnimation(string emojiAnimationName)
    {
        PlayAnimationEmojiByName(emojiAnimationName);
    }

    private void PlayAnimationEmojiByName(string syncEmojiAnimationName)
    {
        // Loads from a Resources folder by path; a missing name returns null and aborts with a
        // log.
        AnimationClip clip = GetEmojiAnimByName(syncEmojiAnimationName);
        if (clip != null)
        {
            _playerEmojiAnimOverride["F_Standing_Idle_001"] = clip;
            _playerAnimator.runtimeAnimatorController = _playerEmojiAnimOverride;
        }
        else
        {
            LogHelper.LogError($"Not found animation name [{syncEmojiAnimationName}]", gameObject);
            return;
        }

        // Stopping the previous coroutine prevents its callback from restoring the base controller
        // midway through the new emoji.
        if (_playEmojiCoroutine != null) StopCoroutine(_playEmojiCoroutine);
        _playEmojiCoroutine = StartCoroutine(PlayerEmojiAnimation(clip.length, () =>
        {
            // Restore the animator controller and re-check the avatar mask for the current platform.
            _playerAnimator.runtimeAnimatorController = _playerAnimatorController;
            // Only the owner rechecks the avatar mask after the controller is restored.
            if (HasInputAuthority) ApplyAvatarMaskForPlatform();
            StopCoroutine(_playEmojiCoroutine);
        }));
    }

    private IEnumerator PlayerEmojiAnimation(float emojiAnimLength, Action onAnimationFinished)
    {
        EnablePlayerIk(false);
        _playerAnimator.Play(EmojiAnimation);
        // Waits the clip length plus 0.3 s; a 2 s clip runs about 2.3 s before IK and the
        // controller are restored.
        var remainingTime = emojiAnimLength + 0.3f;
        while (remainingTime >= 0f)
        {
            remainingTime -= Time.deltaTime;
            yield return null;
        }

        EnablePlayerIk(true);
        onAnimationFinished?.Invoke();
    }

    private void EnablePlayerIk(bool isEnable)
    {
        // Self Action Layer weight is 1 while the emoji plays and 0 afterwards.
        _playerAnimator.SetLayerWeight(_playerAnimator.GetLayerIndex("Self Action Layer"), isEnable ? 0 : 1);
        if (!IsOwnerVR) return;
        // Looks up VRIK on the Animator's GameObject rather than using the cached _vrik, and only
        // for VR owners.
        if (_playerAnimator.TryGetComponent(out VRIK vrIk))
        {
            vrIk.solver.IKPositionWeight = isEnable ? 1 : 0;
        }
        else
        {
            LogHelper.LogError("Not found VRIK to set emoji!!!", gameObject);
        }
    }

    private AnimationClip GetEmojiAnimByName(string name)
    {
        return Resources.Load<AnimationClip>(name);
    }
}
