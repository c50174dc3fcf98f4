/*
 * Base component for UI images whose content arrives later. On Awake it finds an Image or RawImage
 * on the same GameObject. Subclasses then call ShowLoading and ShowError to put placeholder art
 * into whichever of the two is present. When the serialized flag is on, it also reuses or adds an
 * ImageAspectRatioHandler and asks it to update after each placeholder swap.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Elrenex._App.Core.UI.Loader
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class ImageLoader : MonoBehaviour
    {
        [SerializeField] protected Sprite loadingSprite;
        [SerializeField] protected Sprite errorSprite;
        [SerializeField] protected Texture2D loadingTexture;
        [SerializeField] protected Texture2D errorTexture;
        [SerializeField] private bool autoAddAspectRatioHandler = true;

        protected Image imageComponent;
        protected RawImage rawImageComponent;
        /// <summary>
        /// Stays null when autoAddAspectRatioHandler is off, so the null-conditional
        /// UpdateAspectRatio calls below then do nothing.
        /// </summary>
        private ImageAspectRatioHandler aspectRatioHandler;

        protected virtual void Awake()
        {
            imageComponent = GetComponent<Image>();
            rawImageComponent = GetComponent<RawImage>();

            // This only logs and Awake carries on; with neither component present, ShowLoading and
            // ShowError change nothing.
            if (imageComponent == null && rawImageComponent == null)
            {
                Debug.LogError($"[ImageLoader] GameObject '{gameObject.name}' requires either an Image or RawImage component.");
            }

            if (autoAddAspectRatioHandler)
            {
                // An existing handler on the GameObject is reused, so a second one is never added.
                aspectRatioHandler = GetComponent<ImageAspectRatioHandler>();
                if (aspectRatioHandler == null)
                {
                    aspectRatioHandler = gameObject.AddComponent<ImageAspectRatioHandler>();
                }
            }
        }

        public virtual void LoadImage()
        {
          
        }

        protected void ShowLoading()
        {
            // The Image path wins when both components exist. The RawImage texture is used only
            // when there is no Image or no sprite for this state. When neither placeholder fits,
            // nothing changes and the aspect ratio is not updated.
            if (imageComponent != null && loadingSprite != null)
            {
                imageComponent.sprite = loadingSprite;
                aspectRatioHandler?.UpdateAspectRatio();
            }
            else if (rawImageComponent != null && loadingTexture != null)
            {
                rawImageComponent.texture = loadingTexture;
                aspectRatioHandler?.UpdateAspectRatio();
            }
        }

        protected void ShowError()
        {
            // Uses the same Image-first order as ShowLoading, but with the error sprite and error
            // texture.
            if (imageComponent != null && errorSprite != null)
            {
                imageComponent.sprite = errorSprite;
                aspectRatioHandler?.UpdateAspectRatio();
            }
            else if (rawImageComponent != null && errorTexture != null)
            {
                rawImageComponent.texture = errorTexture;
                aspectRatioHandler?.UpdateAspectRatio();
            }
        }
    }
}
