using Newtonsoft.Json.Linq;
using RootMotion.FinalIK;
using Elrenex.QuickOutline.Scripts;
using Elrenex.Shared.Network.Player;
using System.Collections;
using UnityEngine;

/// <summary>
/// Simple desktop grab system that attaches the object to the player's right hand,
/// synchronised after the VRIK solver pass, and restores physics on release.
/// </summary>
public class DesktopGrabAttach : MonoBehaviour
{
    [Header("Outline")]
    [SerializeField] private OutlineCustom outline;

    [Header("Hand Animation")]
    [SerializeField] private XRHandAnimation handAnimation = XRHandAnimation.Grab;

    [SerializeField] private float outlineWidthShow = 5f;

    [Header("Rigidbody")]
    [Tooltip("If true, Rigidbody is set to kinematic while held so it doesn't fall or collide erratically.")]
    [SerializeField] private bool makeKinematicWhileHeld = true;

    [Tooltip("Time (seconds) to delay re-enabling collider after throwing. Prevents collision with player. Set to ~2 seconds for safety.")]
    [SerializeField] private float collisionRestoreDelay = 2f;

    [Tooltip("Very small offset when throwing to prevent Z-fighting, not a teleport distance.")]
    [SerializeField] private float throwOffsetDistance = 0.01f;

    // Cached component references
    private VRIK _vrik;
    private Animator _playerAnimator;
    /// <summary>
    /// Read from the shared references on every access, never cached here.
    /// </summary>
    private LocalPlayerController _playerController => HardwareComponentReferences.Instance.LocalPlayerController;
    private static readonly int rightHandPoseHash = Animator.StringToHash("R_Hand_Pose");

    // Grab state
    private Transform _trackedHand;
    private bool _isGrabbed = false;
    public bool IsGrabbed => _isGrabbed;
    private bool _isHovering = false;

    // Rigidbody caching
    private Rigidbody _rigidbody;
    private Collider _collider;
    private Collider _playerCollider;
    private bool _wasKinematic;
    private bool _usedGravity;
    
    bool _wasDetectingCollisions;

    private void Start()
    {
        // In VR the component disables itself before caching the rigidbody and collider, so
        // LateUpdate never runs and those fields stay null.
        if(PlayerPlatformDetector.IsVR())
        {
            enabled = false;
            return;
        }

        _rigidbody = GetComponent<Rigidbody>();
        // Only colliders on child objects count; one on this object itself is skipped, and the
        // first child whose subtree has any collider wins.
        _collider = GetColliderInChildrenOnly();

        if (outline != null)
        {
            // Starts with no outline until Hover sets a width.
            outline.OutlineWidth = 0;
        }
    }

    private Collider GetColliderInChildrenOnly()
    {
        foreach (Transform child in transform)
        {
            Collider childCollider = child.GetComponentInChildren<Collider>();
            if (childCollider != null)
            {
                return childCollider;
            }
        }

        return null;
    }

    private void LateUpdate()
    {
        if (!_isGrabbed || _trackedHand == null)
            return;

        UpdateInteractableTransform();
    }

    /// <summary>
    /// Hover state: outline only.
    /// </summary>
    public void Hover()
    {
        // No highlight while the object is held.
        if (_isGrabbed) return;

        _isHovering = true;
        // Show outline
        if (outline != null)
        {
            outline.OutlineWidth = outlineWidthShow;
        }
    }

    /// <summary>
    /// Stop hover state.
    /// </summary>
    public void Unhover()
    {
        _isHovering = false;
        // Hide outline only if not grabbed (grabbed objects keep outline off anyway)
        if (outline != null && !_isGrabbed)
        {
            outline.OutlineWidth = 0f;
        }
    }
    /// <summary>
    /// Start grabbing - attach to the hand and follow it after each IK pass
    /// </summary>
    public void Grab()
    {
        // CRITICAL: Refresh component references (VRIK may not be ready at Start, loaded dynamically)
        _vrik = HardwareComponentReferences.Instance.Vrik;
        _playerAnimator = HardwareComponentReferences.Instance.Animator;

        // Without VRIK there is no solver to follow, so the grab is refused before any state
        // changes.
        if (_vrik == null)
        {
            return;
        }

        _isGrabbed = true;

        // Prefer the player controller's grab point, fall back to the VRIK hand bone
        if (_playerController != null)
        {
            // The grab point wins; the VRIK hand bone is used only when there is no local player
            // controller.
            _trackedHand = _playerController.RightGrabPoint;
        }
        else
        {
            _trackedHand = _vrik.references.rightHand;
        }

        // Remove highlight outline while grabbed
        if (outline != null)
        {
            outline.OutlineWidth = 0;
        }

        // Save original state and make kinematic while held
        if (makeKinematicWhileHeld && _rigidbody != null)
        {
            // Saved and restored under the same condition, so release puts back exactly what grab
            // changed.
            _wasKinematic = _rigidbody.isKinematic;
            _usedGravity = _rigidbody.useGravity;
            _rigidbody.isKinematic = true;
            _rigidbody.useGravity = false;
        }
        
        if (_rigidbody != null)
        {
            _wasDetectingCollisions = _rigidbody.detectCollisions;
            // The held object is moved by writing its transform, so collisions stay off to keep it
            // from pushing other bodies.
            _rigidbody.detectCollisions = false;
        }

        _playerCollider = HardwareComponentReferences.Instance?.PlayerCollider;
        if (_collider != null && _playerCollider != null)
        {
            // This pair stays ignored after release for collisionRestoreDelay seconds.
            Physics.IgnoreCollision(_collider, _playerCollider, true);
        }

        // We subscribe to VRIK's late solver update so we sync after the IK pass.
        _vrik.GetIKSolver().OnPostUpdate += OnPostUpdate;

        if (_playerAnimator != null)
        {
            _playerAnimator.SetInteger(rightHandPoseHash, (int)handAnimation);
        }
    }

    /// <summary>
    /// Release without throwing velocity
    /// </summary>
    public void Release()
    {
        ThrowWithVelocity(Vector3.zero);
    }

    /// <summary>
    /// Release and throw with calculated velocity from the grab
    /// </summary>
    public void ThrowWithVelocity(Vector3 velocity)
    {
        // Makes release idempotent, since OnDisable and OnDestroy can both call Release.
        if (!_isGrabbed)
            return;

        _isGrabbed = false;
        _isHovering = false;

        // Restore rigidbody state
        if (makeKinematicWhileHeld && _rigidbody != null)
        {
            _rigidbody.isKinematic = _wasKinematic;
            _rigidbody.useGravity = _usedGravity;
        }
        
        if (_rigidbody != null)
        {
            _rigidbody.detectCollisions = _wasDetectingCollisions;
        }

        // Apply throw velocity
        if (_rigidbody != null && velocity != Vector3.zero)
        {
            // A zero velocity, as from Release, leaves the rigidbody's current velocity untouched.
            _rigidbody.velocity = velocity;
        }

        // Apply a small offset in throw direction to prevent Z-fighting
        if (velocity != Vector3.zero && _trackedHand != null)
        {
            // The nudge ignores speed: a throw at 5 m/s along +x moves the object 0.01 m along +x.
            transform.position += velocity.normalized * throwOffsetDistance;
        }

        // Re-enable collider with delay to prevent visible player collision
        if (_collider != null && _playerCollider != null)
        {
            // Runs on this component, so the restore only happens if it is still enabled when the
            // delay ends.
            StartCoroutine(RestorePhysicsIgnoreCollisionDelayed(_collider, _playerCollider, collisionRestoreDelay));
        }

        // Hide outline
        if (outline != null)
        {
            outline.OutlineWidth = 0;
        }

        // Unsubscribe
        if (_vrik != null)
        {
            // Removes the handler from the same VRIK instance that Grab subscribed to.
            _vrik.GetIKSolver().OnPostUpdate -= OnPostUpdate;
        }

        if (_playerAnimator != null)
        {
            _playerAnimator.SetInteger(rightHandPoseHash, 0);
        }

        // Cleared last, because the offset step above checks it.
        _trackedHand = null;
    }

    /// <summary>
    /// Together with LateUpdate, this puts the object at the hand both after each IK solve and at
    /// the end of the frame.
    /// </summary>
    private void OnPostUpdate()
    {
        // After VRIK has updated hand positions each solver pass, directly set the object's transform
        // to the hand's transform so there's zero lag and no velocity-leakage on release.
        if (!_isGrabbed || _trackedHand == null)
            return;

        UpdateInteractableTransform();
    }
    
    IEnumerator RestorePhysicsIgnoreCollisionDelayed(Collider objectCollider, Collider playerCollider, float delay)
    {
        yield return new WaitForSeconds(delay);
        Physics.IgnoreCollision(objectCollider, playerCollider, false);
    }

    /// <summary>
    /// Copies world position and rotation exactly, so any offset between hand and object is dropped
    /// and the object's pivot sits on the grab point.
    /// </summary>
    private void UpdateInteractableTransform()
    {
        // Take the hand's rotation
        Quaternion currentRotation = _trackedHand.rotation;

        // Direct sync to the hand target (no lerp for instant response)
        transform.position = _trackedHand.position;
        transform.rotation = currentRotation;
    }

    private void OnDisable()
    {
        // Restore collision detection before releasing
        if (_isGrabbed && _rigidbody != null)
        {
            _rigidbody.detectCollisions = _wasDetectingCollisions;
        }
        
        if (_isGrabbed)
        {
            // Undoes the kinematic, gravity and collision changes and the solver subscription.
            Release();
        }
    }

    private void OnDestroy()
    {
        if (_isGrabbed)
        {
            Release();
        }
    }
}
