/*
 * Keeps a camera child component in step across the network and registers it as a media camera. On
 * the state-authority peer, OnComponentsLoaded parses the raw JSON into SyncData and copies it
 * into the networked on state, clip planes, offsets and field of view. Every peer subscribes to
 * the parent's OnAddressableLoaded. When the visual arrives, the controller is set up from the
 * current networked values, and the component is added to MediaResourcesManager under the scene
 * object's id. The small handlers each forward one networked value to CameraComponentController.
 */
using Fusion;
using UnityEngine;
using Newtonsoft.Json;
using Elrenex.Features.Server.Sync.Data;
using Elrenex.Core.Ioc;
using Elrenex.Common.Data.Network;
using Elrenex.Shared.Media;
using Elrenex.Shared.VContainer;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    [Elrenex.Core.Ioc.Injectable(Scope.IN_GAME)]
    public partial class CameraComponentNetworkSync : ChildComponentNetworkBase
    {
        /// <summary>
        /// This is looked up on each access from the in-game lifetime scope singleton, so the scope
        /// must exist when SetCameraData runs.
        /// </summary>
        private InGamePresenter _inGamePresenter => InGameLifeTimeScope.Instance.InGamePresenter;
        
        public RenderTexture _renderTextureCamera;
        public Material matDataCamera;

        private CameraComponentSyncData _syncData;
        
        private CameraComponentController _cameraComponentController;
        public override ChildComponentControllerBase ChildComponentController { get; set; }
        
        protected override void AwakeOverride()
        {
            _cameraComponentController = GetComponent<CameraComponentController>();
            ChildComponentController = _cameraComponentController;
        }
        
        public override void OnComponentsLoaded()
        {
            if (HasStateAuthority && ComponentRawData != null)
            {
                SyncData = JsonConvert.DeserializeObject<CameraComponentSyncData>(ComponentRawData.ToString());
                SetSyncDataDefault();
            }

            // The camera is set up only through this event, so until the parent's addressable
            // visual loads, the controller has no camera data.
            ParentSyncObjectController.OnAddressableLoaded += SetCameraData;
        }

        private void SetCameraData(GameObject obj)
        {
            Debug.Log("SetCameraData");
            
            // A new data object is built from the networked properties and not from SyncData, so
            // non-authority peers use the replicated values.
            _cameraComponentController.SetCameraData(new CameraComponentSyncData
            {
                isOn = IsOn,
                offsetPosition = OffsetPosition,
                offsetRotation = OffsetRotation,
                near = Near,
                far = Far,
                fieldOfView = FieldOfView
            }, ParentSyncObjectController.GetVisualComponent());

            SetCameraId();
        }

        private void SetCameraId()
        {
            // The camera is keyed by the networked scene object's id as a string, so two
            // components on the same object would share one key.
            var id = ParentSyncObjectController.NetworkedSceneObject.id.ToString();
            _inGamePresenter.GetManager<MediaResourcesManager>().AddCamera(id, this);
        }

        private void SetSyncDataDefault()
        {
            // _syncData keeps the parsed defaults so the reset handler can restore them later.
            _syncData = SyncData;
            IsOn = SyncData.isOn;
            Near = SyncData.near;
            Far = SyncData.far;
            OffsetPosition = SyncData.offsetPosition;
            OffsetRotation = SyncData.offsetRotation;
            FieldOfView = SyncData.fieldOfView;
        }

        public void ClearOutRenderTexture(RenderTexture renderTexture)
        {
            // The active render texture is saved and restored around the clear, so later rendering
            // still targets whatever was active before.
            RenderTexture rt = RenderTexture.active;
            RenderTexture.active = renderTexture;
            
            // This clears both depth and colour to transparent black.
            GL.Clear(true, true, Color.clear);
            
            RenderTexture.active = rt;
        }

        private void OnChangeCameraFieldOfView() =>
            _cameraComponentController.OnChangeCameraFieldOfView(FieldOfView);
        
        private void OnChangeCameraFar() =>
            _cameraComponentController.OnChangeCameraFar(Far);
        
        private void OnChangeCameraNear() =>
            _cameraComponentController.OnChangeCameraNear(Near);
        
        private void OnChangePosition() =>
            _cameraComponentController.OnChangePosition(OffsetPosition);
    
        private void OnChangeRotation() =>
            _cameraComponentController.OnChangeRotation(OffsetRotation);

        protected override void OnIsOnChanged() => _cameraComponentController.OnChangeStatus(IsOn);
        
        protected override void SpawnedOverride()
        {
        }
        
        [ContextMenu("Reset Camera")]
        protected virtual void OnHandleTriggerComponentResetToDefaultAction()
        {
            // The camera settings go back to the values parsed from JSON at load, and the
            // networked handlers push each one to the controller.
            IsOn = _syncData.isOn;
            SetSyncDataDefault();
        }
    }
}
