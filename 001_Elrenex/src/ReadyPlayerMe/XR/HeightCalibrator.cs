using System;
using Elrenex.Core.Settings;
using UnityEngine;

namespace ReadyPlayerMe.XR
{
    /// <summary>
    /// Fits the avatar to the user: the calibrated height (from the tracking settings, or the
    /// default) scales the avatar from its own height, and sizes the character capsule.
    /// </summary>
    public class HeightCalibrator : MonoBehaviour
    {
        [SerializeField] private Transform avatarRoot;
        [SerializeField] private float avatarHeight = 1.7f;
        [SerializeField] private float defaultUserHeight = 1.7f;
        [SerializeField] private float widthRatio = 0.25f;

        public float capsuleHeight = 1.7f;
        public float capsuleWidth = 0.425f;

        public float Scale { get; private set; } = 1f;
        public float LastCalibratedHeight { get; private set; } = 1.7f;
        public bool IsLocalSpawn { get; private set; }

        /// <summary>
        /// Raised after the local user's height is calibrated, so the network copy can share it.
        /// </summary>
        public event Action OnCallCalibrateHeight;

        private float _userHeight;

        public void InitializeLocalSpawn()
        {
            IsLocalSpawn = true;
        }

        public void CalibrateHeight()
        {
            var height = _userHeight > 0f ? _userHeight : defaultUserHeight;
            CalibrateBody(height / avatarHeight, height);
            OnCallCalibrateHeight?.Invoke();
        }

        public void CalibrateBody(float scale, float height)
        {
            Scale = scale;
            LastCalibratedHeight = height;
            capsuleHeight = height;
            capsuleWidth = height * widthRatio;
            if (avatarRoot != null)
                avatarRoot.localScale = Vector3.one * scale;
        }

        public void OnTrackingSettingsChanged(TrackingIKSettings trackingIKSettings)
        {
            _userHeight = trackingIKSettings.Height;
            CalibrateHeight();
        }
    }
}
