/*
 * Renders a view from a camera placed under a visual into a small render texture, shown through an
 * unlit material. SetCameraData stores the sync values as defaults, and SetupComponentDataDefault
 * applies them, creating the child camera on first use. The OnChange methods then adjust single
 * camera properties and do nothing before the camera exists. Reset applies the stored defaults
 * again.
 */
using Newtonsoft.Json.Linq;
using Elrenex.Core.Download;
using Elrenex.Core.Log;
using Elrenex.Core.Networking.GraphQL;
using Elrenex.Features.Server.Sync.Data;
using Elrenex.Shared.Utils;
using Fusion;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    public class CameraComponentController : ChildComponentControllerBase
    {
        /// <summary>
        /// Snapshot of the last sync data. Reset applies these values again rather than the current
        /// camera values.
        /// </summary>
        private bool _isOnDefault;
        private float _nearDefault;
        private float _farDefault;
        private float _fieldOfViewDefault;
        private Vector3 _offsetPositionDefault;
        private Vector3 _offsetRotationDefault;
        private Camera _cameraObject;
        private RenderTexture _renderTextureCamera;
        private Material _matDataCamera;
        private Transform _visual;

        public void SetCameraData(CameraComponentSyncData cameraComponentSyncData, Transform visual)
        {
            _visual = visual;
            
            IsOn = cameraComponentSyncData.isOn;
            _isOnDefault = cameraComponentSyncData.isOn;
            _offsetPositionDefault = cameraComponentSyncData.offsetPosition;
            _offsetRotationDefault = cameraComponentSyncData.offsetRotation;
            _nearDefault = cameraComponentSyncData.near;
            _farDefault = cameraComponentSyncData.far;
            _fieldOfViewDefault = cameraComponentSyncData.fieldOfView;

            SetupComponentDataDefault();
        }

        private void SetupComponentDataDefault()
        {
            // The child camera is created only once; later setups and resets reuse it and only
            // reapply values.
            if (_cameraObject == null)
            {
                GameObject gameObject = new GameObject();
                gameObject.name = "GameObjectCamera";
                gameObject.transform.SetParent(_visual);
                _cameraObject = gameObject.AddComponent<Camera>();
            }

            // A 256 by 256 texture with a 16-bit depth buffer. Each call creates a new texture and
            // material and points the camera and fields at the new pair.
            _renderTextureCamera = new RenderTexture(256, 256, 16, RenderTextureFormat.ARGB32);
            _renderTextureCamera.Create();
            _cameraObject.targetTexture = _renderTextureCamera;
            _renderTextureCamera.Release();
            // A URP Unlit material with the render texture as its base map, so surfaces using it
            // show what the camera sees.
            _matDataCamera = new Material(Shader.Find("Universal Render Pipeline/Unlit"));
            _matDataCamera.SetTexture("_BaseMap", _renderTextureCamera);

            // The camera's enabled state comes from the default on flag, not the current IsOn, so
            // a reset turns the camera back to its synced start state.
            _cameraObject.enabled = _isOnDefault;
            _cameraObject.nearClipPlane = _nearDefault;
            _cameraObject.farClipPlane = _farDefault;
            _cameraObject.transform.localPosition = _offsetPositionDefault;
            // Rotation offsets are Euler degrees in the visual's space; for example (0, 90, 0)
            // turns the camera 90 degrees about the local Y axis.
            _cameraObject.transform.localRotation = Quaternion.Euler(_offsetRotationDefault);
            _cameraObject.transform.localScale = new Vector3(1, 1, 1);
            _cameraObject.fieldOfView = _fieldOfViewDefault;
        }

        public void OnChangeCameraFieldOfView(float fieldOfView)
        {
            if (_cameraObject == null)
            {
                return;
            }

            _cameraObject.fieldOfView = fieldOfView;
        }

        public void OnChangeCameraFar(float far)
        {
            if (_cameraObject == null)
            {
                return;
            }

            _cameraObject.farClipPlane = far;
        }


        public void OnChangeCameraNear(float near)
        {
            if (_cameraObject == null)
            {
                return;
            }

            _cameraObject.nearClipPlane = near;
        }

        public void OnChangePosition(Vector3 offsetPosition)
        {
            if (_cameraObject == null)
            {
                return;
            }

            _cameraObject.transform.localPosition = offsetPosition;
        }

        public void OnChangeRotation(Vector3 offsetRotation)
        {
            if (_cameraObject == null)
            {
                return;
            }

            _cameraObject.transform.localRotation = Quaternion.Euler(offsetRotation);
        }

        public void OnChangeStatus(bool isOn)
        {
            if (_cameraObject == null)
            {
                return;
            }
            // The texture is cleared before toggling, so a camera that is switched off does not
            // leave its last frame visible on the material.
            ClearOutRenderTexture(_renderTextureCamera);
            _cameraObject.enabled = isOn;
        }
        
        private void ClearOutRenderTexture(RenderTexture renderTexture) 
        {
            // The active render target is saved and restored around the clear, so other rendering
            // keeps its target. Color and depth are both cleared to transparent black.
            RenderTexture rt = RenderTexture.active;
            RenderTexture.active = renderTexture;
            GL.Clear(true, true, Color.clear); 
            RenderTexture.active = rt;
        }
        
        protected override void OnStartComponent()
        {
            LogHelper.LogWarning($"OnStartComponent {GetType().Name}", gameObject);
            
            // Start and stop both apply IsOn as it stands, so the result depends on IsOn at the
            // time of the call.
            OnChangeStatus(IsOn);
        }

        protected override void OnStopComponent()
        {
            LogHelper.LogWarning($"OnStopComponent {GetType().Name}", gameObject);
            
            OnChangeStatus(IsOn);
        }

        protected override void OnResetComponentToDefault()
        {
            LogHelper.LogWarning($"OnResetComponentToDefault {GetType().Name}", gameObject);
            
            // Reset rebuilds from the stored defaults, including a new texture and material.
            SetupComponentDataDefault();
        }
    }
}
