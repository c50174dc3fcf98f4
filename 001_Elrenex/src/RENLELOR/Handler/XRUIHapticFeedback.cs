using Elrenex.Shared.Network.Player;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RENLELOR.Handler
{
    /// <summary>
    /// Sends a haptic pulse to the hands when the pointer enters this control or selects it, with
    /// the intensity and duration of the matching HapticSettings.
    /// </summary>
    public class XRUIHapticFeedback : MonoBehaviour, IPointerEnterHandler, IPointerDownHandler
    {
        private const float DefaultDuration = 0.015f;

        public HapticSettings OnHoverEnter = new HapticSettings();
        public HapticSettings OnSelectEnter = new HapticSettings();

        private HapticManager _hapticManager;

        public void OnPointerEnter(PointerEventData eventData) => Send(OnHoverEnter);

        public void OnPointerDown(PointerEventData eventData) => Send(OnSelectEnter);

        private void Send(HapticSettings settings)
        {
            if (settings == null || !settings.active) return;
            if (_hapticManager == null) _hapticManager = FindAnyObjectByType<HapticManager>();
            if (_hapticManager == null) return;
            _hapticManager.SendHapticImpulseAll(settings.intensity, settings.duration > 0f ? settings.duration : DefaultDuration);
        }
    }
}
