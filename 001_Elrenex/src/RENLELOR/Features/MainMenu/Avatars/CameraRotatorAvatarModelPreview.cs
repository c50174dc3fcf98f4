/*
 * Orbits a preview camera around an avatar model and lets the user drag to rotate it. Start pulls
 * the model transform and camera from the injected AvatarModelPreviewController, frames the camera
 * so the model's renderer bounds fit, records that pose as the rest pose and starts a slow
 * auto-rotation. Pointer down stops auto-rotation and any pending reset, and drags orbit the
 * camera. The end of a drag, hooked through an EventTrigger set up in OnEnable, starts a timer
 * that eases the camera back to the rest pose and then resumes auto-rotation. The two coroutine
 * fields are null whenever their coroutine is not running, which the start and stop helpers rely
 * on.
 */
using System.Collections;
using System.Linq;
using EnhancedUI.EnhancedScroller;
using Elrenex.Core.Ioc;
using RENLELOR.Features.Avatar;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using VContainer;

namespace RENLELOR.Features.MainMenu.Avatars
{
    [Injectable(Scope.CLIENT_ROOT)]
    public partial class CameraRotatorAvatarModelPreview : MonoBehaviour, IDragHandler, IPointerDownHandler
    {
        private Transform _modelTransform;
        private Camera _previewCamera;
        private Vector2 _lastMousePosition;
        /// <summary>
        /// Rest pose recorded by SetupCamera; every reset eases the camera back to this rotation
        /// and the position below.
        /// </summary>
        private Quaternion _initialCameraRotation;
        private Vector3 _initialCameraPosition;
        /// <summary>
        /// Point that every orbit and LookAt turns around: the center of the model's combined
        /// bounds, shifted up by _centerYOffset.
        /// </summary>
        private Vector3 _rotationCenter;
        private bool _isDragging;
        private Coroutine _autoRotationCoroutine;
        private Coroutine _resetTimerCoroutine;

        private float _rotationSpeed = 40f;
        private float _autoRotationSpeed = 10f;
        private float _defaultDistanceMultiplier = 0.5f;
        private float _centerYOffset = 0f;
        /// <summary>
        /// Seconds to wait after a drag ends before returning to the rest pose;
        /// _resetTransitionDuration is how long that return takes.
        /// </summary>
        private float _resetDelay = 5f;
        private float _resetTransitionDuration = 0.55f;
        private float _bufferDistance = 1.82f;

        [Inject] private AvatarModelPreviewController _avatarModelPreviewController;

        private void OnEnable()
        {
            // Inisialisasi EventTrigger untuk EndDrag
            EventTrigger trigger = gameObject.GetComponent<EventTrigger>();
            if (trigger == null)
                trigger = gameObject.AddComponent<EventTrigger>();
            // Adds the EndDrag entry only when none exists, so enabling the object again does not
            // register OnEndDrag a second time.
            if (trigger.triggers.All(t => t.eventID != EventTriggerType.EndDrag))
            {
                EventTrigger.Entry endDragEntry = new EventTrigger.Entry
                {
                    eventID = EventTriggerType.EndDrag
                };
                endDragEntry.callback.AddListener((data) => OnEndDrag());
                trigger.triggers.Add(endDragEntry);
            }
            

            // Start runs after the first OnEnable, so the camera is still null then and the first
            // framing and auto-rotation come from InitializeComponents; this branch acts only on
            // later re-enables.
            if (_previewCamera != null) // Periksa validitas kamera
            {
                ResetRotation();
                StartAutoRotation();
            }
        }

        private void Start()
        {            
            InitializeComponents();
        }

        private void InitializeComponents()
        {
            _modelTransform = _avatarModelPreviewController.GetAvatarModelTransform();
            _previewCamera = _avatarModelPreviewController.GetCameraAvatarPreview();

            // With either reference missing the component disables itself, so no camera setup or
            // auto-rotation runs.
            if (_modelTransform == null || _previewCamera == null)
            {
                Elrenex.Core.Log.LogHelper.LogError("Model or PreviewCamera is not assigned in AvatarModelPreviewController.");
                enabled = false;
                return;
            }

            SetupCamera();
            StartAutoRotation();
        }

        private void SetupCamera()
        {
            if (_modelTransform == null) return;

            Bounds bounds = CalculateModelBounds();
            Vector3 modelCenter = bounds.center;
            _rotationCenter = modelCenter + new Vector3(0, _centerYOffset, 0f);

            float fov = _previewCamera.fieldOfView * Mathf.Deg2Rad;
            float aspect = _previewCamera.aspect;
            Vector3 modelSize = bounds.extents;

            // Each distance is how far the camera must sit for that half-extent to fill half the
            // field of view. The larger one wins, then the depth extent is added, the multiplier
            // scales the sum and the buffer is added. With a 60° FOV (tan 30° ≈ 0.577), aspect 1.5
            // and extents (0.5, 1, 0.3), height gives about 1.73 and width about 0.58. That makes
            // 1.73 + 0.3 = 2.03, times 0.5 ≈ 1.02, plus 1.82 ≈ 2.84.
            float distanceForHeight = (modelSize.y + Mathf.Abs(_centerYOffset)) / Mathf.Tan(fov / 2f);
            float distanceForWidth = modelSize.x / (Mathf.Tan(fov / 2f) * aspect);
            float distance = Mathf.Max(distanceForHeight, distanceForWidth) + modelSize.z;
            distance *= _defaultDistanceMultiplier;
            distance += _bufferDistance;

            // Places the camera on the world +Z side of the center, whichever way the model faces.
            _previewCamera.transform.position = _rotationCenter + new Vector3(0, 0, distance);
            _previewCamera.transform.LookAt(_rotationCenter);

            _initialCameraRotation = _previewCamera.transform.rotation;
            _initialCameraPosition = _previewCamera.transform.position; // Simpan posisi awal
        }

        private Bounds CalculateModelBounds()
        {
            Renderer[] renderers = _modelTransform.GetComponentsInChildren<Renderer>();

            if (renderers.Length == 0)
            {
                Elrenex.Core.Log.LogHelper.LogWarning("Model has no Renderer components.");
                // With no renderers, a one-unit box at the model's position keeps the framing math
                // working.
                return new Bounds(_modelTransform.position, Vector3.one);
            }

            // Seeds the bounds with the first renderer rather than a default Bounds, which would
            // pull the world origin into the result; encapsulating that renderer again in the loop
            // changes nothing.
            Bounds bounds = renderers[0].bounds;
            foreach (Renderer renderer in renderers)
            {
                bounds.Encapsulate(renderer.bounds);
            }

            return bounds;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Records the press point so the first OnDrag delta is measured from here, not from
            // where an earlier drag ended.
            _lastMousePosition = eventData.position;
            _isDragging = true;
            StopAutoRotation();
            StopResetTimer(); // Stop timer when drag starts
        }

        public void OnDrag(PointerEventData eventData)
        {
            Vector2 mousePosition = eventData.position;
            Vector2 delta = mousePosition - _lastMousePosition;

            // Vertical drag tilts around the camera's horizontal axis, horizontal drag orbits around
            // world up; the sign flip makes dragging left turn the camera right.
            float rotationY = delta.y * _rotationSpeed * Time.deltaTime;
            // The pixel delta is scaled by _rotationSpeed and frame time; a 10-pixel move at speed
            // 40 in a 0.02 s frame turns 8 degrees.
            float rotationX = -delta.x * _rotationSpeed * Time.deltaTime;

            _previewCamera.transform.RotateAround(_rotationCenter, Vector3.up, rotationX);
            _previewCamera.transform.RotateAround(_rotationCenter, -_previewCamera.transform.right, rotationY);
            // Re-aims at the center after the two turns so the model stays centered in view.
            _previewCamera.transform.LookAt(_rotationCenter);

            _lastMousePosition = mousePosition;
        }

        private void OnEndDrag()
        {
            _isDragging = false;
            // A timer left from an earlier drag is stopped in OnPointerDown, before this new one
            // is started.
            _resetTimerCoroutine = StartCoroutine(ResetTimer()); // Start timer after drag ends
        }

        private IEnumerator AutoRotate()
        {
            // Never ends on its own and stops only through StopAutoRotation; it turns 10 degrees
            // per second about world up.
            while (true)
            {
                _previewCamera.transform.RotateAround(_rotationCenter, Vector3.up, _autoRotationSpeed * Time.deltaTime);
                yield return null;
            }
        }

        private IEnumerator ResetTimer()
        {
            yield return new WaitForSeconds(_resetDelay); // Wait for 5 seconds
            // Waits for the whole eased return to finish before restarting auto-rotation.
            yield return StartCoroutine(SmoothResetRotation()); // Reset with smooth transition
            StartAutoRotation(); // Resume auto-rotation
        }

        private IEnumerator SmoothResetRotation()
        {
            Vector3 startPosition = _previewCamera.transform.position;
            Quaternion startRotation = _previewCamera.transform.rotation;
            float elapsedTime = 0f;

            while (elapsedTime < _resetTransitionDuration)
            {
                elapsedTime += Time.deltaTime;
                float t = elapsedTime / _resetTransitionDuration;
                // With the 0.55 s duration, an elapsed time of 0.275 gives t = 0.5, which eases to
                // 0.5. On the last frame the elapsed time can overshoot; t = 1.1 eases to about
                // 0.97, so the loop can end short of the rest pose.
                t = t * t * (3f - 2f * t); // Smooth Step (ease-in/out)

                _previewCamera.transform.position = Vector3.Lerp(startPosition, _initialCameraPosition, t);
                _previewCamera.transform.rotation = Quaternion.Slerp(startRotation, _initialCameraRotation, t);

                yield return null;
            }

            // Pastikan posisi dan rotasi benar-benar di nilai akhir
            _previewCamera.transform.position = _initialCameraPosition;
            _previewCamera.transform.rotation = _initialCameraRotation;
            _previewCamera.transform.LookAt(_rotationCenter);
        }

        /// <summary>
        /// Cancels auto-rotation and any pending timer before easing back, but does not restart
        /// auto-rotation itself; OnEnable calls StartAutoRotation right after it.
        /// </summary>
        public void ResetRotation()
        {
            StopAutoRotation();
            StopResetTimer();
            StartCoroutine(SmoothResetRotation()); // Use smooth reset on external call
        }

        public void ToggleAutoRotation(bool enable)
        {
            // Will not start while a drag is in progress or while auto-rotation is already
            // running.
            if (enable && !_isDragging && _autoRotationCoroutine == null)
            {
                StartAutoRotation();
            }
            else if (!enable && _autoRotationCoroutine != null)
            {
                StopAutoRotation();
            }
        }

        private void StartAutoRotation()
        {
            // The null check keeps a second AutoRotate from running beside the first.
            if (_autoRotationCoroutine == null)
            {
                _autoRotationCoroutine = StartCoroutine(AutoRotate());
            }
        }

        private void StopAutoRotation()
        {
            if (_autoRotationCoroutine != null)
            {
                // Clearing the handle afterwards marks the coroutine as stopped, so
                // StartAutoRotation can start a new one.
                StopCoroutine(_autoRotationCoroutine);
                _autoRotationCoroutine = null;
            }
        }

        private void StopResetTimer()
        {
            if (_resetTimerCoroutine != null)
            {
                StopCoroutine(_resetTimerCoroutine);
                _resetTimerCoroutine = null;
            }
        }

        private void OnDestroy()
        {
            StopAutoRotation();
            StopResetTimer();
        }
    }
}
