/*
 * Sizes a UI element to match the aspect ratio of whichever picture it shows, an Image sprite or a
 * RawImage texture, through its AspectRatioFitter. Awake caches the components and may force the
 * fitter's mode. UpdateAspectRatio must run after Awake, and again each time the sprite or texture
 * changes. It reads the picture's pixel size, writes width divided by height into the fitter, and
 * re-centres the RectTransform in its parent.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Elrenex._App.Core.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(AspectRatioFitter))]
    public class ImageAspectRatioHandler : MonoBehaviour
    {
        [Tooltip("If true, will override the AspectRatioFitter's aspect mode on Awake. If false, keeps the Inspector setting.")]
        [SerializeField] private bool overrideAspectMode = true; // Setting default to true so it guarantees the fit mode is applied

        [Tooltip("The aspect mode to use when overrideAspectMode is true.")]
        [SerializeField] private AspectRatioFitter.AspectMode aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;

        private Image _imageComponent;
        private RawImage _rawImageComponent;
        private AspectRatioFitter _aspectFitter;
        private RectTransform _rectTransform;

        private void Awake()
        {
            // Cache components
            _imageComponent = GetComponent<Image>();
            _rawImageComponent = GetComponent<RawImage>();
            _aspectFitter = GetComponent<AspectRatioFitter>();
            _rectTransform = GetComponent<RectTransform>();

            // This is only a warning, and the object stays usable; UpdateAspectRatio later finds
            // no source and leaves the ratio as it was.
            if (_imageComponent == null && _rawImageComponent == null)
            {
                Debug.LogWarning($"[ImageAspectRatioHandler] GameObject '{gameObject.name}' has no Image or RawImage component.");
            }

            if (_aspectFitter != null && overrideAspectMode)
            {
                _aspectFitter.aspectMode = aspectMode;
            }
        }

        /// <summary>
        /// Recalculates aspect ratio based on the currently assigned texture and applies it to the AspectRatioFitter.
        /// </summary>
        public void UpdateAspectRatio()
        {
            // This also returns when the method is called before Awake has filled the cached
            // fields.
            if (_aspectFitter == null)
                return;

            float width = 1f;
            float height = 1f;
            bool hasValidImage = false;

            // Check standard Image first
            if (_imageComponent != null && _imageComponent.sprite != null)
            {
                width = _imageComponent.sprite.rect.width;
                height = _imageComponent.sprite.rect.height;
                hasValidImage = true;
            }
            // Check RawImage
            else if (_rawImageComponent != null && _rawImageComponent.texture != null)
            {
                width = _rawImageComponent.texture.width;
                height = _rawImageComponent.texture.height;
                hasValidImage = true;
            }

            // A missing picture or a zero side returns early and keeps the previous ratio, so
            // nothing is ever divided by zero.
            if (!hasValidImage || width == 0 || height == 0)
                return;

            // For example, a 1920 by 1080 texture gives 1920 / 1080 ≈ 1.778.
            float newAspectRatio = width / height;

            // Apply to AspectRatioFitter
            _aspectFitter.aspectRatio = newAspectRatio;

            // Force center pivot and anchors
            _rectTransform.pivot = new Vector2(0.5f, 0.5f);
            _rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            _rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            _rectTransform.anchoredPosition = Vector2.zero;
        }
    }
}
