/*
 * Narrows the main camera, and a UI camera under it, to render only one named layer while a world
 * loads, then puts both cameras' original culling masks back. Awake finds the cameras and the
 * layer index and records the masks once. EnableLayerFilter swaps in a single-layer mask.
 * RestoreLayerFilter, reached from DisableLayerFilter, OnDisable or OnDestroy, writes the recorded
 * masks back. A static count shared by all instances tracks how many are filtering, and a static
 * event fires after each restore; listeners can read IsLayerFilterActive to see whether other
 * instances still filter.
 */
using UnityEngine;
using Elrenex.Core.Log;
using Elrenex.Core.GameState;
using System;

namespace RENLELOR.Features.Loading
{
    public class CameraFilterLoadingWorldProgress : MonoBehaviour
    {
        [SerializeField] private Camera _targetCamera;
        [SerializeField] private Camera _loadingCamera;
        [SerializeField] private Camera _uiCamera;
        /// <summary>
        /// Must name a layer defined in the project's layer settings; otherwise InitializeLayer
        /// disables the component.
        /// </summary>
        [SerializeField] private string visibleLayerName = "VisibleLoadingObjects";
        /// <summary>
        /// Holds -1 when the layer name is unknown; EnableLayerFilter checks for that before
        /// building a mask from it.
        /// </summary>
        private int _visibleLayerIndex;
        /// <summary>
        /// Recorded once in Awake, so a restore returns the camera to its Awake-time mask and
        /// overwrites any change made to it in between.
        /// </summary>
        private int _originalCullingMask;
        /// <summary>
        /// Stays 0 when there is no UI camera; it is only written back when a UI camera exists.
        /// </summary>
        private int _originalUiCullingMask;
        /// <summary>
        /// Per-instance guard: each instance adds at most one to the shared count, and a second
        /// restore does nothing.
        /// </summary>
        private bool _isLayerFilterEnabled;
        /// <summary>
        /// Number of instances whose filter is on, shared by all instances. Example: two instances
        /// enable (count 2) and one restores (count 1); IsLayerFilterActive stays true until the
        /// second one restores.
        /// </summary>
        private static int _activeLayerFilterCount;
        /// <summary>
        /// Raised after every restore by any instance, even when other instances still keep the
        /// count above zero.
        /// </summary>
        public static event Action OnLayerFilterRestored;
        public static bool IsLayerFilterActive => _activeLayerFilterCount > 0;

        private void Awake()
        {
            InitializeCamera();
            InitializeLayer();
        }

        private void InitializeCamera()
        {
            if (_targetCamera == null)
            {
                // The UI camera is looked up only on this path, as the first child of the main
                // camera, and GetChild(0) throws if there is no child. When the target is set in
                // the Inspector, the UI camera keeps its Inspector value.
                _targetCamera = HardwareComponentReferences.Instance.MainCameraTransform;
                _uiCamera = _targetCamera.transform.GetChild(0).GetComponent<Camera>();
            }
            // This overwrites any Inspector value, and the null-conditional leaves it null when no
            // HardwareComponentReferences instance exists.
            _loadingCamera = HardwareComponentReferences.Instance?.LoadingCamera;
            if (_targetCamera == null)
            {
                LogHelper.LogError("No Camera found in AvatarComponentReferences or assigned in Inspector.", this);
                // The masks are not recorded on this path, and EnableLayerFilter refuses to run
                // while _targetCamera is null.
                enabled = false;
                return;
            }
            _originalUiCullingMask = _uiCamera != null ? _uiCamera.cullingMask : 0;
            _originalCullingMask = _targetCamera.cullingMask;
        }

        private void InitializeLayer()
        {
            // NameToLayer returns -1 for a name with no layer.
            _visibleLayerIndex = LayerMask.NameToLayer(visibleLayerName);
            if (_visibleLayerIndex == -1)
            {
                LogHelper.LogError($"Layer '{visibleLayerName}' does not exist. Please create this layer in Unity Editor.", this);
                enabled = false;
            }
        }

        public void EnableLayerFilter()
        {
            // The method is public and can be called even after Awake disabled the component, so
            // the camera and layer are checked again here.
            if (_targetCamera == null || _visibleLayerIndex == -1)
            {
                SceneTransitionFlowLogger.Log(
                    "CameraFilter",
                    "EnableLayerFilterSkippedInvalid",
                    $"hasTargetCamera={_targetCamera != null} visibleLayerIndex={_visibleLayerIndex}",
                    this);
                LogHelper.LogWarning("Cannot enable layer filter due to invalid camera or layer.", this);
                return;
            }

            SceneTransitionFlowLogger.Log(
                "CameraFilter",
                "EnableLayerFilterStart",
                $"target={_targetCamera.name} ui={(_uiCamera != null ? _uiCamera.name : "<null>")} originalMask={_originalCullingMask} originalUiMask={_originalUiCullingMask} activeCount={_activeLayerFilterCount}",
                this);
            // The mask has only the chosen layer's bit set. For layer 8 that is 1 << 8 = 256, so
            // the camera draws nothing but objects on that layer.
            _targetCamera.cullingMask = 1 << _visibleLayerIndex;
            if (_uiCamera != null)
            {
                _uiCamera.cullingMask = 1 << _visibleLayerIndex;
            }

            // A second Enable reapplies the masks but is counted once, so the shared count stays
            // equal to the number of filtering instances.
            if (!_isLayerFilterEnabled)
            {
                _activeLayerFilterCount++;
            }

            _isLayerFilterEnabled = true;
            SceneTransitionFlowLogger.Log(
                "CameraFilter",
                "EnableLayerFilterApplied",
                $"visibleLayer={visibleLayerName} mask={_targetCamera.cullingMask} uiMask={(_uiCamera != null ? _uiCamera.cullingMask : -1)} activeCount={_activeLayerFilterCount}",
                this);
        }

        public void DisableLayerFilter()
        {
            // Uses the same restore path as OnDisable and OnDestroy; when no filter is on, this
            // call does nothing.
            RestoreLayerFilter();
        }

        private void OnDisable()
        {
            // Restoring here means disabling the component in the middle of a load does not leave
            // the cameras on the single-layer mask.
            RestoreLayerFilter();
        }

        private void OnDestroy()
        {
            // Unity calls OnDisable before OnDestroy, so when both run, the second call finds the
            // flag cleared and returns.
            RestoreLayerFilter();
        }

        private void RestoreLayerFilter()
        {
            // Returning here keeps repeated or unmatched restores from lowering the shared count
            // or raising the event.
            if (!_isLayerFilterEnabled)
            {
                return;
            }

            // If the camera has been destroyed, only the UI camera mask is restored, but the flag
            // and the count are still cleared.
            if (_targetCamera == null)
            {
                SceneTransitionFlowLogger.Log(
                    "CameraFilter",
                    "RestoreLayerFilterSkippedNullCamera",
                    $"activeCount={_activeLayerFilterCount}",
                    this);
                LogHelper.LogWarning("Cannot disable layer filter due to null camera.", this);
                if (_uiCamera != null)
                {
                    _uiCamera.cullingMask = _originalUiCullingMask;
                }
                _isLayerFilterEnabled = false;
                // Mathf.Max keeps the shared count from going below zero.
                _activeLayerFilterCount = Mathf.Max(0, _activeLayerFilterCount - 1);
                OnLayerFilterRestored?.Invoke();
                return;
            }

            SceneTransitionFlowLogger.Log(
                "CameraFilter",
                "RestoreLayerFilterStart",
                $"target={_targetCamera.name} ui={(_uiCamera != null ? _uiCamera.name : "<null>")} restoreMask={_originalCullingMask} restoreUiMask={_originalUiCullingMask} activeCount={_activeLayerFilterCount}",
                this);
            _targetCamera.cullingMask = _originalCullingMask;

            if (_uiCamera != null)
            {
                _uiCamera.cullingMask = _originalUiCullingMask;
            }
            // The flag is cleared before the event is raised, so a listener that calls back into
            // this instance finds it already restored.
            _isLayerFilterEnabled = false;
            _activeLayerFilterCount = Mathf.Max(0, _activeLayerFilterCount - 1);
            SceneTransitionFlowLogger.Log(
                "CameraFilter",
                "RestoreLayerFilterApplied",
                $"targetMask={_targetCamera.cullingMask} uiMask={(_uiCamera != null ? _uiCamera.cullingMask : -1)} activeCount={_activeLayerFilterCount}",
                this);
            OnLayerFilterRestored?.Invoke();
            SceneTransitionFlowLogger.Log(
                "CameraFilter",
                "OnLayerFilterRestoredInvoked",
                $"activeCount={_activeLayerFilterCount}",
                this);
        }
    }
}
