/*
 * Scales a UI element up while the pointer is over it and back to its starting scale when the
 * pointer leaves, animating with DOTween. It can also show an extra object only for the duration
 * of the hover.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Elrenex.Features.CLIENT.UI_NAVIGATION
{
    public class UIHoverScaleHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private Vector3 _originalScale;

        [Tooltip("Optional GameObject to activate or deactivate when this UI element is hovered over.")]
        public GameObject objectToActivate;

        public Vector3 hoverScale = new Vector3(1.2f, 1.2f, 1.2f);

        [Tooltip("Duration of the scale animation in seconds.")]
        public float scaleDuration = 0.15f;

        private Tween _currentTween;
        private bool _isHovered;

        private void Awake()
        {
            // Captured once in Awake, so scale changes made later by other code are overwritten
            // when the pointer leaves.
            _originalScale = transform.localScale;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // The flag drops repeated enter events, so a running tween is not restarted.
            if (_isHovered) return;
            _isHovered = true;

            // Killing the previous tween stops an unfinished enter animation and exit animation
            // from competing over localScale.
            _currentTween?.Kill();

            if (objectToActivate != null)
                objectToActivate.SetActive(true);
            _currentTween = transform.DOScale(hoverScale, scaleDuration).SetEase(Ease.OutQuad);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!_isHovered) return;
            _isHovered = false;

            _currentTween?.Kill();

            if (objectToActivate != null)
                objectToActivate.SetActive(false);
            _currentTween = transform.DOScale(_originalScale, scaleDuration).SetEase(Ease.OutQuad);
        }
    }
}
