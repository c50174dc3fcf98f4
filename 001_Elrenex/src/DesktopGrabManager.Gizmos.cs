using UnityEngine;

public partial class DesktopGrabManager
{
    // Cached grab ray for gizmo rendering, written by the raycast each frame.
    private Vector3 _gizmoRayOrigin;
    private Vector3 _gizmoRayDirection;

    /// <summary>
    /// Draws the last grab ray: green up to the hit with a sphere on it, red at full length on a miss.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (!showGizmo || _gizmoRayDirection == Vector3.zero) return;

        Gizmos.color = _gizmoDidHit ? Color.green : Color.red;
        var end = _gizmoRayOrigin + _gizmoRayDirection.normalized * _gizmoHitDistance;
        Gizmos.DrawLine(_gizmoRayOrigin, end);
        if (_gizmoDidHit) Gizmos.DrawWireSphere(end, gizmoHitSphereRadius);
    }
}
