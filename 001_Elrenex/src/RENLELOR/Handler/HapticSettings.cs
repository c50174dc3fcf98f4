using UnityEngine;

namespace RENLELOR.Handler
{
    [System.Serializable]
    public class HapticSettings
    {
        public bool active;
        /// <summary>
        /// Range limits the inspector only; values set from code are not clamped.
        /// </summary>
        [Range(0f, 1f)]
        public float intensity;
        public float duration; // Duration in seconds for the haptic pulse
    }
}
