/*
 * Relays body height calibration for a networked player. Only the instance with input authority
 * hooks its local HeightCalibrator and the tracking IK settings, and it starts a delayed first
 * calibration. Each calibration request it raises is forwarded as an RPC carrying scale and
 * height, so other peers apply the same body calibration. Despawned undoes what Spawned set up,
 * behind the same authority check.
 */
using System.Collections;
using Fusion;
using ReadyPlayerMe.XR;
using Elrenex.Core.Ioc;
using Elrenex.Core.Settings;
using UnityEngine;
using VContainer;

namespace Elrenex.Shared.Network.Player
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class NetworkHeightCalibrator : NetworkBehaviour
    {
        [Inject] private GlobalSettingsManager _globalSettingsManager;
        [SerializeField] private HeightCalibrator _heightCalibrator;
        private TrackingIKSettings _trackingIKSettings;

        public override void Spawned()
        {
            // Proxies stop here, so they never subscribe or calibrate locally; they only receive
            // RpcCalibrateHeight.
            if (!HasInputAuthority)
            {
                return;
            }
            
            _heightCalibrator.OnCallCalibrateHeight += OnCallCalibrateHeight;

            // The injected manager may be absent, so the null-conditional leaves the settings
            // unset and the subscription below is skipped.
            _trackingIKSettings = _globalSettingsManager?.GetTrackingIKSettings();
            if (_trackingIKSettings)
            {
                _trackingIKSettings.Subscribe(OnTrackingSettingsChanged);
            }
            
            StartCoroutine(Initialize());
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            if (!HasInputAuthority)
            {
                return;
            }
            
            _heightCalibrator.OnCallCalibrateHeight -= OnCallCalibrateHeight;
            
            if (_trackingIKSettings)
            {
                _trackingIKSettings.Unsubscribe(OnTrackingSettingsChanged);
            }
            
            // Stops the pending Initialize coroutine if despawn comes within its two-second delay.
            StopAllCoroutines();
        }

        private IEnumerator Initialize()
        {
            // The first calibration runs two seconds after spawn.
            yield return new WaitForSeconds(2f);
            
            _heightCalibrator.InitializeLocalSpawn();
            _heightCalibrator.CalibrateHeight();
        }
        
        private void OnTrackingSettingsChanged(TrackingIKSettings trackingIKSettings)
        {
            _heightCalibrator.OnTrackingSettingsChanged(trackingIKSettings);
        }

        private void OnCallCalibrateHeight()
        {
            RpcCalibrateHeight(_heightCalibrator.Scale, _heightCalibrator.LastCalibratedHeight);
        }

        /// <summary>
        /// InvokeLocal = false keeps the sender from running this on itself; its own calibrator
        /// already holds the scale and height it sent.
        /// </summary>
        [Rpc(RpcSources.InputAuthority, RpcTargets.All, InvokeLocal = false)]
        private void RpcCalibrateHeight(float scale, float height)
        {
            _heightCalibrator.CalibrateBody(scale, height);
        }
    }
}
