/*
 * Orbits a preview camera around an avatar model, with idle auto-rotation, pointer-drag rotation
 * and a timed return to a starting view. Start pulls the model and camera from the injected
 * preview controller, frames the camera on the model's combined renderer bounds and records that
 * pose as the home pose. A pointer press stops auto-rotation and any pending reset. Dragging
 * orbits the camera around the bounds center. The end of a drag starts a timer that eases the
 * camera back home and then resumes auto-rotation. Every orbit pivots on rotationCenter, which
 * SetupCamera sets once.
 */
using System.Collections;
using RENLELOR.Features.Avatar;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using UnityEngine;
using UnityEngine.EventSystems;
using VContainer;


namespace RENLELOR.Features.Login.Avatar
{
    [Injectable(Scope.CLIENT_ROOT)]
    public partial class CameraRotator : MonoBehaviour, IDragHandler, IPointerDownHandler
    {
        public Transform model;             
        public Camera previewCamera;
        private Vector2 lastMousePosition;

        /// <summary>
        /// Drag sensitivity in degrees per pixel per second of frame time: at 40 and a 0.016 s
        /// frame, a 10 px drag turns 6.4 degrees.
        /// </summary>
        private float rotationSpeed = 40f;         
        /// <summary>
        /// Camera distance as a fraction of the bounds diagonal; see SetupCamera.
        /// </summary>
        private float defaultDistanceMultiplier = 0.3f; 
        /// <summary>
        /// Idle orbit speed in degrees per second around the world up axis.
        /// </summary>
        private float autoRotationSpeed = 10f; 

        /// <summary>
        /// Home pose captured in Start right after framing; SmoothResetRotation returns the camera
        /// here.
        /// </summary>
        private Quaternion initialCameraRotation;
        private Vector3 initialCameraPosition;
        private Vector3 rotationCenter;

        /// <summary>
        /// Seconds after a drag ends before the camera starts returning home.
        /// </summary>
        private float resetDelay = 5f;             
        private float resetTransitionDuration = 0.5f; 
        /// <summary>
        /// Set on pointer down and cleared on drag end; ToggleAutoRotation will not start
        /// auto-rotation while it is true.
        /// </summary>
        private bool isDragging = false;           
        
        private Coroutine autoRotationCoroutine;
        private Coroutine resetTimerCoroutine;
        private EventTrigger.Entry _endDragEntry;
        
        [Inject] private AvatarModelPreviewController _avatarModelPreviewController;

        private void Start()
        {
            model = _avatarModelPreviewController.GetAvatarModelTransform();
            previewCamera = _avatarModelPreviewController.GetCameraAvatarPreview();
            // If either reference is missing, the component stops here, so no framing, home pose
            // or auto-rotation is set up.
            if (model == null || previewCamera == null)
            {
                LogHelper.LogError("Hãy gán model và previewCamera trong Inspector!");
                return;
            }

            // Framing must come before capturing the home pose, otherwise a reset would return to
            // the unframed placement.
            SetupCamera();

            initialCameraRotation = previewCamera.transform.rotation;
            initialCameraPosition = previewCamera.transform.position;
            // Bắt đầu tự động xoay
            autoRotationCoroutine = StartCoroutine(AutoRotate());
        }

        private void SetupCamera()
        {
            Bounds bounds = CalculateModelBounds(model);
            rotationCenter = bounds.center;

            // Example: bounds size (1, 2, 0.5) has a diagonal of about 2.29, giving a distance of
            // about 0.69.
            float distance = bounds.size.magnitude * defaultDistanceMultiplier;

            previewCamera.transform.position = rotationCenter + new Vector3(0, 0, distance);
            previewCamera.transform.LookAt(rotationCenter);
        }

        private Bounds CalculateModelBounds(Transform target)
        {
            Renderer[] renderers = target.GetComponentsInChildren<Renderer>();
            // With no renderers, a unit-sized box at the model's position is returned, so framing
            // still gets a center and a nonzero size.
            if (renderers.Length == 0)
            {
                LogHelper.LogWarning("Model không có Renderer!");
                return new Bounds(target.position, Vector3.one);
            }

            // Seeding with the first renderer's bounds instead of a default Bounds keeps the
            // origin out of the union; encapsulating that first one again in the loop changes
            // nothing.
            Bounds combinedBounds = renderers[0].bounds;
            foreach (Renderer rend in renderers)
            {
                combinedBounds.Encapsulate(rend.bounds);
            }

            return combinedBounds;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Seeds the delta so the first OnDrag measures from the press point.
            lastMousePosition = eventData.position;
            isDragging = true;

            // Stopping both coroutines leaves the camera to the user until the drag ends.
            if (autoRotationCoroutine != null)
            {
                StopCoroutine(autoRotationCoroutine);
                autoRotationCoroutine = null;
            }

            if (resetTimerCoroutine != null)
            {
                StopCoroutine(resetTimerCoroutine);
                resetTimerCoroutine = null;
            }
            
        }

        public void OnDrag(PointerEventData eventData)
        {
            Vector2 currentMousePosition = eventData.position;
            Vector2 delta = currentMousePosition - lastMousePosition;

            // Vertical pointer motion tilts around world X, and horizontal motion, with its sign
            // inverted, orbits around world up.
            float horizontalRotation = delta.y * rotationSpeed * Time.deltaTime;
            float verticalRotation = -delta.x * rotationSpeed * Time.deltaTime;

            previewCamera.transform.RotateAround(rotationCenter, Vector3.up, verticalRotation);
            previewCamera.transform.RotateAround(rotationCenter, Vector3.right, horizontalRotation);
            // Re-aims at the center after both rotations so the model stays in view.
            previewCamera.transform.LookAt(rotationCenter);

            lastMousePosition = currentMousePosition;
        }

        /// <summary>
        /// The EndDrag entry is replaced on each enable, so only one listener stays registered
        /// across disable/enable cycles.
        /// </summary>
        private void OnEnable()
        {
            EventTrigger trigger = gameObject.GetComponent<EventTrigger>();
            if (trigger == null)
            {
                trigger = gameObject.AddComponent<EventTrigger>();
            }

            trigger.triggers.Remove(_endDragEntry);
            _endDragEntry = new EventTrigger.Entry { eventID = EventTriggerType.EndDrag };
            _endDragEntry.callback.AddListener((data) => { OnEndDrag(); });
            trigger.triggers.Add(_endDragEntry);
        }

        private void OnEndDrag()
        {
            isDragging = false;
            // This timer is what later brings the camera home and restarts auto-rotation.
            resetTimerCoroutine = StartCoroutine(ResetTimer());
        }

        private IEnumerator AutoRotate()
        {
            // Runs until stopped by a pointer press, ToggleAutoRotation(false) or destroy, turning
            // autoRotationSpeed times frame time degrees each frame.
            while (true)
            {
                previewCamera.transform.RotateAround(rotationCenter, Vector3.up,
                    autoRotationSpeed * Time.deltaTime);
                yield return null;
            }
        }

        private IEnumerator ResetTimer()
        {
            yield return new WaitForSeconds(resetDelay);

            // Waiting on the reset makes auto-rotation resume only once the camera is back at its
            // home pose.
            yield return StartCoroutine(SmoothResetRotation());
            autoRotationCoroutine = StartCoroutine(AutoRotate());
        }

        private IEnumerator SmoothResetRotation()
        {
            Vector3 initialPosition = previewCamera.transform.position;
            Quaternion initialRotation = previewCamera.transform.rotation;

            float elapsedTime = 0f;

            

            while (elapsedTime < resetTransitionDuration)
            {
                elapsedTime += Time.deltaTime;
                float t = elapsedTime / resetTransitionDuration;
                // Smoothstep easing: t = 0.25 becomes 0.15625 and t = 0.5 stays 0.5, so motion
                // starts and ends slowly.
                t = t * t * (3f - 2f * t);

                previewCamera.transform.position = Vector3.Lerp(initialPosition, initialCameraPosition, t);
                previewCamera.transform.rotation = Quaternion.Slerp(initialRotation, initialCameraRotation, t);
                yield return null;
            }

            // The last frame's raw t can exceed 1, where smoothstep drops back below 1 (t = 1.1
            // gives 0.968), so the home pose is set exactly after the loop.
            previewCamera.transform.position = initialCameraPosition;
            previewCamera.transform.rotation = initialCameraRotation;
            previewCamera.transform.LookAt(rotationCenter); // Đảm bảo vẫn nhìn vào model

            LogHelper.Log("Camera smoothly reset to initial position and rotation.");
        }

        public void ResetRotation()
        {
            // Runs only the eased return; it neither stops nor starts auto-rotation or the reset
            // timer.
            StartCoroutine(SmoothResetRotation());
        }

        public void ToggleAutoRotation(bool enable)
        {
            // Starting is skipped if an auto-rotation handle already exists or a drag is in
            // progress, so repeated calls do not stack orbits.
            if (enable && autoRotationCoroutine == null && !isDragging)
            {
                autoRotationCoroutine = StartCoroutine(AutoRotate());
            }
            else if (!enable && autoRotationCoroutine != null)
            {
                StopCoroutine(autoRotationCoroutine);
                autoRotationCoroutine = null;
            }
        }

        private void OnDestroy()
        {
            if (autoRotationCoroutine != null)
            {
                StopCoroutine(autoRotationCoroutine);
            }

            if (resetTimerCoroutine != null)
            {
                StopCoroutine(resetTimerCoroutine);
            }
        }
    }
}
