/*
 * Shows a downloaded particle effect under an offset child of this object and plays or stops it
 * with the component's state. SetVfxData records IsOn and the offset, then awaits an addressable
 * download and waits for the matching spawn event. When that event comes, the spawned object is
 * parented under the offset child, the component job is marked Spawning and then Active, and the
 * effect is set from IsOn. Start and stop play or clear the effect directly.
 */
using System;
using System.Threading.Tasks;
using Fusion;
using Elrenex.Common.Data.Network;
using Elrenex.Core.GameState;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Features.Server.Sync.Data;
using UnityEngine;
using VContainer;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    [Injectable(Scope.IN_GAME)]
    public class VfxComponentController : ChildComponentControllerBase
    {
        private ParticleSystem _currentVfx;
        private Vector3 _positionOffset;

        private Transform _vfxParent;
        
        [Inject] private ProcessingManagerForDownload _processingManager;
        [Inject] private ProcessingManagerForComponent _processingManagerForComponent;

        /// <summary>
        /// Creates the offset child only once. OnPositionOffsetChanged moves that child, so
        /// SetVfxData relies on this having run.
        /// </summary>
        protected override void AwakeOverride()
        {
            if (_vfxParent != null)
            {
                return;
            }
            _vfxParent = new GameObject("VFX Offset").transform;
            _vfxParent.SetParent(transform, false);
        }

        public async void SetVfxData(VFXComponentSyncData vfxComponentSyncData)
        {
            IsOn = vfxComponentSyncData.isOn;
            _positionOffset = vfxComponentSyncData.positionOffset;
            OnPositionOffsetChanged(_positionOffset);

            await CreateRequestDownloadData(vfxComponentSyncData.resource);
        }
        
        private async Task CreateRequestDownloadData(ResourceSceneObject resourceSceneObject)
        {
            var version = resourceSceneObject.version.ToString();
            var addressableKey = resourceSceneObject.key.ToString();
            var goId = await _processingManager.DownloadAddressable<GameObject>(version, addressableKey);

            // The handler is added once the download id is known. It removes itself only on a
            // matching successful spawn, and any other result leaves it subscribed.
            _processingManager.OnAddressableSpawned += OnAddressableObjectSpawned;

            return;

            void OnAddressableObjectSpawned(AddressableSpawnResult result)
            {
                if (result.IsSuccessMatch(goId))
                {
                    _processingManagerForComponent.UpdateJobStatus(goId.ToString(), addressableKey,
                        WorldObjectStatus.Spawning);
                    SetupVisual(result.GoVisual);
                    _processingManagerForComponent.UpdateJobStatus(goId.ToString(), addressableKey,
                        WorldObjectStatus.Active);
                    _processingManager.OnAddressableSpawned -= OnAddressableObjectSpawned;
                }
            }
        }

        private void SetupVisual(GameObject resultGoVisual)
        {
            // Passing false for worldPositionStays keeps the prefab's local pose relative to the
            // offset child.
            resultGoVisual.transform.SetParent(_vfxParent, false);
            
            // Only the root object is checked. Without a ParticleSystem there, _currentVfx is null
            // and OnOFFVFX does nothing.
            if (!resultGoVisual.TryGetComponent<ParticleSystem>(out _currentVfx))
            {
                LogHelper.LogError("Not found VFX component in the prefab: " + resultGoVisual.name, this.gameObject);
            }

            SetVfxStatus();
        }

        private void SetVfxStatus()
        {
            OnOFFVFX(IsOn);
        }
        
        public void OnOFFVFX(bool status)
        {
            if (_currentVfx == null)
            {
                return;
            }

            // Both calls include child particle systems, and StopEmittingAndClear also removes
            // particles that are already alive.
            if (status)
            {
                _currentVfx.Play(true);
            }
            else
            {
                _currentVfx.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }
        
        public void OnPositionOffsetChanged(Vector3 positionOffset)
        {
            _vfxParent.localPosition = positionOffset;
        }
        
        protected override void OnStartComponent()
        {
            // Start and stop force play or clear, regardless of IsOn.
            OnOFFVFX(true);
        }

        protected override void OnStopComponent()
        {
            OnOFFVFX(false);
        }

        protected override void OnResetComponentToDefault()
        {
        }
    }
}
