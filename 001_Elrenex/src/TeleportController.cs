/*
 * Turns a camera-aimed ray into a validated blink target and moves the player there on request.
 * Each frame the caller passes the aiming state to Tick. While aiming, a ray from the camera is
 * cast against groundLayer, the hit point is lifted by half the controller height, and a capsule
 * test decides whether the spot is free. The marker is then shown and eased toward the hit point,
 * or hidden. TryTeleport reads the _canTeleport and _targetPosition values left by the last Tick,
 * so a Tick with aiming must come before it, and Start must have run to set up the camera and
 * marker.
 */
using System;
using UnityEngine;

public partial class TeleportController : MonoBehaviour
{
    [Header("Reference")]
    [SerializeField]
    private CharacterController controller;

    [SerializeField] private Transform visual;

    [SerializeField] private GameObject blinkMarker;
    [SerializeField] private LayerMask groundLayer;

    [Header("Blink Settings")]
    [SerializeField] private float maxDistance = 10f;

    [SerializeField] private float blinkMoveSpeed = 5f;

    public float LastTeleportYaw { get; private set; }

    public event Action<Vector3, Vector3> OnTeleported;
    
    private Camera _playerCamera;
    private bool _canTeleport = false;
    private Vector3 _targetPosition;
    private GameObject _blinkGameObject;

    private void Start()
    {
        _playerCamera = HardwareComponentReferences.Instance.MainCameraTransform;
        _blinkGameObject = Instantiate(blinkMarker);
        _blinkGameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        // SCENE CLEANUP: destroy spawned blinkMarker instance
        if (_blinkGameObject != null)
            Destroy(_blinkGameObject);
    }

    /// <summary>
    /// Releasing the aim clears _canTeleport, so a TryTeleport that follows returns false until a
    /// new aiming Tick finds a valid spot.
    /// </summary>
    public void Tick(bool isAiming)
    {
        if (isAiming)
        {
            UpdateBlinkTarget();
        }
        else
        {
            _blinkGameObject?.SetActive(false);
            _canTeleport = false;
        }
    }

    public bool TryTeleport()
    {
        if (!_canTeleport) return false;

        Teleport(_targetPosition);
        return true;
    }

    private void UpdateBlinkTarget()
    {
        if (_playerCamera == null) return;
        if (_blinkGameObject == null) return;

        Vector3 playerPosition = controller != null
            ? controller.transform.position
            : transform.position;

        // The range is counted from the camera, so the camera-to-player gap is added to keep the
        // reach near maxDistance from the player. For example, a camera 3 m from the player with
        // maxDistance 10 casts 13 m.
        float distanceToPlayer = Vector3.Distance(_playerCamera.transform.position, playerPosition);
        if (Physics.Raycast(
                new Ray(_playerCamera.transform.position, _playerCamera.transform.forward),
                out var hitInfo,
                maxDistance + distanceToPlayer,
                groundLayer))
        {
            _targetPosition = FindTeleportPosition(hitInfo);
            // With controller height 2 and a hit at y 0, the target is y 1 and the capsule spans y
            // 1.1 to y 3. Any collider in that span, on any layer, blocks the teleport.
            _canTeleport = ValidatePosition(_targetPosition);

            if (_canTeleport && blinkMarker != null)
            {
                // The marker covers deltaTime × blinkMoveSpeed of the remaining gap each frame. At
                // 60 fps and speed 5, that is about 8%, so it trails the hit point smoothly.
                Vector3 newPos =Vector3.Lerp(_blinkGameObject.transform.position, hitInfo.point, Time.deltaTime * blinkMoveSpeed);
                Quaternion newRotation = Quaternion.LookRotation(_playerCamera.transform.forward);
                // A hidden marker snaps straight to the hit point, so it does not glide in from
                // where it was last shown.
                if (!_blinkGameObject.gameObject.activeInHierarchy)
                {
                    _blinkGameObject.transform.position = hitInfo.point;
                    // Only the camera's yaw is kept, so the marker stays upright whatever the
                    // pitch.
                    _blinkGameObject.transform.rotation = Quaternion.Euler(0, newRotation.eulerAngles.y, 0);
                    _blinkGameObject.SetActive(true);
                }
                else
                {
                    _blinkGameObject.transform.position = newPos;
                    _blinkGameObject.transform.rotation = Quaternion.Euler(0, newRotation.eulerAngles.y, 0);
                }
            }
            else
            {
                // The ray hit but the spot failed the capsule test; _canTeleport is already false
                // here.
                _blinkGameObject?.SetActive(false);
            }
        }
        else
        {
            _blinkGameObject?.SetActive(false);
            _canTeleport = false;
        }
    }

    private Vector3 FindTeleportPosition(RaycastHit hit)
    {
        Vector3 position = hit.point;
        // This places the point half the controller height above the hit. For example, height 2
        // puts it 1 m up.
        position.y += controller.height / 2;
        return position;
    }

    private bool ValidatePosition(Vector3 pos) => !Physics.CheckCapsule(
        pos + Vector3.up * 0.1f, // Bắt đầu từ chân
        pos + Vector3.up * controller.height, // Kết thúc ở đầu
        controller.radius
    );

    private void Teleport(Vector3 position)
    {
        // The position before the move is captured so it can go out as the second event argument.
        var playerPosition = transform.position;
        if (controller != null)
        {
            // The CharacterController is disabled while its transform is written directly, then
            // enabled again.
            controller.enabled = false;
            controller.transform.position = position;

            Vector3 aim = _playerCamera.transform.forward;
            aim.y = 0f;

            // A camera looking almost straight up or down leaves a flattened vector shorter than
            // 0.1. In that case the facing is left alone and the current yaw is recorded.
            if (aim.sqrMagnitude > 0.01f)
            {
                Quaternion flatRot = Quaternion.LookRotation(aim);

                controller.transform.rotation = flatRot;
                visual.rotation = flatRot;

                LastTeleportYaw = flatRot.eulerAngles.y;
            }
            else
            {
                LastTeleportYaw = transform.eulerAngles.y;
            }

            controller.enabled = true;
        }

        _blinkGameObject?.SetActive(false);
        // Listeners receive the new position first and the previous position second.
        OnTeleported?.Invoke(position, playerPosition);
    }
}
