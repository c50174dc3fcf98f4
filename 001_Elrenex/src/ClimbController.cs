using UnityEngine;

public partial class ClimbController : MonoBehaviour
{
    [Header("Reference")]
    [SerializeField] private CharacterController controller;

    [Header("Climb Settings")]
    [SerializeField] private LayerMask climbableLayer;
    [SerializeField] private float jumpOffImpulse = 4f;
    [SerializeField] private float jumpUpOffImpulse = 5f;
    [SerializeField] private float jumpPushOffImpulse = 2f;

    [Tooltip("Minimum dot product between player forward and direction-to-surface to allow entering climb. 0 = side walls allowed, 0.3 = must roughly face the wall.")]
    [SerializeField] private float enterFacingThreshold = 0.3f;

    [Tooltip("Frames without overlap before exiting climb. Prevents flicker at wall edges.")]
    [SerializeField] private int exitFrameBuffer = 4;

    [Tooltip("Frames to ignore re-entry after ForceExit (jump/grounded). Prevents immediately re-climbing the same wall.")]
    [SerializeField] private int reEntryCooldownFrames = 15;

    private bool _isClimbing;
    private float _climbEntryYaw;
    private Vector3 _surfaceNormal;
    private Collider _lastClimbable;
    private int _noOverlapFrames;
    private int _reEntryCooldown;
    private readonly Collider[] _overlapBuffer = new Collider[8];

    public bool IsClimbing => _isClimbing;
    public Vector3 SurfaceNormal => _surfaceNormal;
    public float ClimbEntryYaw => _climbEntryYaw;
    public float JumpOffImpulse => jumpOffImpulse;
    public float JumpUpOffImpulse => jumpUpOffImpulse;
    public float JumpPushOffImpulse => jumpPushOffImpulse;
    public Collider LastClimbable => _lastClimbable;

    // Called by LocalPlayerController each Update instead of owning its own lifecycle.
    public void Tick()
    {
        // During the cooldown after ForceExit no overlap test runs at all, so climbing cannot
        // restart.
        if (_reEntryCooldown > 0)
        {
            _reEntryCooldown--;
            return;
        }

        Vector3 controllerCenter = controller.transform.position + controller.center;
        Vector3 point1 = controllerCenter - Vector3.up * (controller.height / 2 - controller.radius);
        Vector3 point2 = controllerCenter + Vector3.up * (controller.height / 2 - controller.radius);
        // The probe capsule is 0.1 larger than the controller so walls are found before the
        // controller touches them.
        float radius = controller.radius + 0.1f;

        // Only the first 8 overlaps are kept; triggers count as climbable.
        int count = Physics.OverlapCapsuleNonAlloc(point1, point2, radius, _overlapBuffer, climbableLayer, QueryTriggerInteraction.Collide);

        if (count > 0)
        {
            _noOverlapFrames = 0;
            Collider closest = FindClosestClimbable(controllerCenter, count);

            if (!_isClimbing)
            {
                Vector3 closestPoint = ColliderUtility.GetClosestPoint(closest, controllerCenter);
                Vector3 toSurface    = closestPoint - controllerCenter;
                // Entering requires roughly facing the surface; with the default 0.3 the angle
                // must be within about 72 degrees.
                if (Vector3.Dot(controller.transform.forward, toSurface.normalized) < enterFacingThreshold)
                    return;

                EnterClimb(controllerCenter, closest);
            }
            else
            {
                UpdateSurfaceNormal(controllerCenter, closest);
            }
        }
        else if (_isClimbing)
        {
            _noOverlapFrames++;
            // Exit waits several consecutive overlap-free frames, and any overlap resets the
            // count.
            if (_noOverlapFrames >= exitFrameBuffer)
                ExitClimb();
        }
    }

    // Immediate exit + post-climb cooldown (used by jump input, grounded force-exit, unclimbing).
    public void ForceExit()
    {
        _noOverlapFrames = 0;
        // Cooldown is set before exit so the next Tick skips detection.
        _reEntryCooldown = reEntryCooldownFrames;
        ExitClimb();
    }

    private Collider FindClosestClimbable(Vector3 center, int count)
    {
        Collider closest = _overlapBuffer[0];
        // Callers guarantee count is at least one, so index 0 is filled.
        float closestSqDist = (ColliderUtility.GetClosestPoint(_overlapBuffer[0], center) - center).sqrMagnitude;
        for (int i = 1; i < count; i++)
        {
            float sqDist = (ColliderUtility.GetClosestPoint(_overlapBuffer[i], center) - center).sqrMagnitude;
            if (sqDist < closestSqDist)
            {
                closestSqDist = sqDist;
                closest = _overlapBuffer[i];
            }
        }
        return closest;
    }

    private void EnterClimb(Vector3 controllerCenter, Collider climbable)
    {
        _lastClimbable = climbable;
        _isClimbing = true;
        UpdateSurfaceNormal(controllerCenter, climbable);
        // The entry yaw faces into the wall, the opposite of the outward normal.
        _climbEntryYaw = Quaternion.LookRotation(-_surfaceNormal, Vector3.up).eulerAngles.y;
    }

    private void UpdateSurfaceNormal(Vector3 controllerCenter, Collider climbable)
    {
        Vector3 closestExact = ColliderUtility.GetClosestPoint(climbable, controllerCenter);
        Vector3 dirToPoint   = closestExact - controllerCenter;
        // When the centre lies on or inside the collider, the normal falls back to the reverse of
        // player forward.
        _surfaceNormal = dirToPoint.magnitude > 0.001f ? -dirToPoint.normalized : -controller.transform.forward;
    }

    private void ExitClimb()
    {
        _isClimbing    = false;
        // SurfaceNormal reads zero whenever not climbing.
        _surfaceNormal = Vector3.zero;
    }

    private void OnDrawGizmos()
    {
        if (controller == null) return;
        Vector3 controllerCenter = controller.transform.position + controller.center;
        Vector3 point1 = controllerCenter - Vector3.up * (controller.height / 2 - controller.radius);
        Vector3 point2 = controllerCenter + Vector3.up * (controller.height / 2 - controller.radius);
        float radius = controller.radius + 0.1f;

        Gizmos.color = _isClimbing ? Color.green : Color.yellow;
        Gizmos.DrawWireSphere(point1, radius);
        Gizmos.DrawWireSphere(point2, radius);

        if (_isClimbing)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawRay(controllerCenter, _surfaceNormal);
        }
    }
}
