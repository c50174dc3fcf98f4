/*
 * Shared base for networked environment effects. On spawn each effect registers with the nearest
 * EnvironmentObjectController among its parents. SetActive only writes IsOn, and subclasses react
 * to status changes in OnEnvironmentEffectStatusChanged. The camera-follow part runs only on
 * clients without state authority: it plays or stops the object's ParticleSystem and, while the
 * effect is on, a per-frame coroutine keeps the emitter at the XR camera's position.
 */
using System.Collections;
using Fusion;
using Elrenex.Core.Log;
using Unity.XR.CoreUtils;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Elrenex.Features.Server.Sync.Environment
{
    public abstract partial class EnvironmentEffectControllerBase : NetworkBehaviour
    {
        public NetworkBool IsDefault { get; set; }

        #region Controller

        public override void Spawned()
        {
            // Searches this object and its parents; an effect outside any environment object stays
            // unregistered.
            EnvironmentObjectController envObj = GetComponentInParent<EnvironmentObjectController>();
            if (envObj != null)
            {
                envObj.AddEnvironmentEffect(this);
            }
        }

        public virtual void SpawnedOverride()
        {
        }

        public void SetActive(bool isActive)
        {
            LogHelper.Log($"SetActive: {isActive} {EnvironmentEffectName}");
            // Only the flag changes here; particles and camera following are not touched directly.
            IsOn = isActive;
        }

        public virtual void OnEnvironmentEffectStatusChanged()
        {
        }

        #endregion

        #region Camera Rain and Snow

        private bool _isFollowing = false;
        private Coroutine _followCoroutine;

        public void SetupFollowCamera()
        {
            // The state authority never plays the particles or follows a camera, so only other
            // clients show the effect.
            if (HasStateAuthority)
            {
                return;
            }

            var particle = gameObject.GetComponent<ParticleSystem>();
            if (!particle) return;

            _priviousPosotion = transform.position;
            if (IsOn)
            {
                particle.Play();
                StartFollowingCamera();
            }
            else
            {
                particle.Stop();
                transform.position = _priviousPosotion;
                StopFollowingCamera();
            }
        }

        void StartFollowingCamera()
        {
            // The flag guard stops repeated SetupFollowCamera calls from starting a second
            // coroutine.
            if (!_isFollowing)
            {
                _isFollowing = true;
                _followCoroutine = StartCoroutine(FollowCameraCoroutine());
            }
        }

        void StopFollowingCamera()
        {
            if (_isFollowing)
            {
                _isFollowing = false;
                if (_followCoroutine != null)
                {
                    StopCoroutine(_followCoroutine);
                }
            }
        }

        IEnumerator FollowCameraCoroutine()
        {
            while (_isFollowing)
            {
                // The XR rig is looked up every frame, so a replaced rig is picked up; while none
                // exists, the error is logged every frame.
                var mainCam = FindObjectOfType<XROrigin>()?.Camera?.transform;

                if (mainCam != null)
                {
                    transform.position = mainCam.position;
                    // A fixed 90 degree pitch turns the emitter's local forward axis straight
                    // down, whichever way the head faces.
                    transform.rotation = Quaternion.Euler(90f, 0f, 0f);
                }
                else
                {
                    LogHelper.LogError("Camera not found!");
                }

                yield return null;
            }
        }

        #endregion
    }
}
