/*
 * Builds a mirror at runtime. In Awake it creates a new GameObject at the configured position and
 * rotation, adds a MirrorDisplay to it, and passes on the serialized external RenderTexture and
 * background. These calls happen before the display's own Start, so the display stores them as
 * settings. The public methods move or rotate that object or forward to the display, and OnDestroy
 * destroys the object this component created.
 */
using UnityEngine;

namespace Elrenex.Features.Client.Mirror
{
    public partial class MirrorSystem : MonoBehaviour
    {
        [Header("Mirror Display Settings")]
        [SerializeField]
        private RenderTexture externalRenderTexture;

        [Header("Background Settings")]
        [SerializeField]
        private MirrorCamera.BackgroundType backgroundType;

        [SerializeField]
        private Color backgroundColor = new Color(0.3f, 0.3f, 0.3f, 1f);

        [SerializeField]
        private Texture backgroundTexture = null;

        [SerializeField]
        private Vector3 mirrorPosition = new Vector3(0f, 1.5f, -2f);

        [SerializeField]
        private Quaternion mirrorRotation = Quaternion.identity;

        /// <summary>
        /// Both are created in InitializeMirrorSystem and stay null before Awake, which is why the
        /// public methods check them.
        /// </summary>
        private MirrorDisplay _mirrorDisplay;
        private GameObject _mirrorGameObject;

        void Awake()
        {
            InitializeMirrorSystem();
        }

        private void InitializeMirrorSystem()
        {
            // The new object sits at the scene root, not under this one, so it does not follow
            // this component's transform.
            _mirrorGameObject = new GameObject("MirrorSystem");
            _mirrorGameObject.transform.position = mirrorPosition;
            _mirrorGameObject.transform.rotation = mirrorRotation;

            _mirrorDisplay = _mirrorGameObject.AddComponent<MirrorDisplay>();

            // A null external texture is not forwarded, so the display's own field stays unset.
            if (externalRenderTexture != null)
            {
                _mirrorDisplay.SetExternalRenderTexture(externalRenderTexture);
            }

            ApplyBackground();
        }

        /// <summary>
        /// Uses the same fallback as MirrorDisplay: the Texture type with no texture assigned uses
        /// the color instead.
        /// </summary>
        private void ApplyBackground()
        {
            switch (backgroundType)
            {
                case MirrorCamera.BackgroundType.Color:
                    _mirrorDisplay.SetBackgroundColor(backgroundColor);
                    break;
                case MirrorCamera.BackgroundType.Texture:
                    if (backgroundTexture != null)
                    {
                        _mirrorDisplay.SetBackgroundTexture(backgroundTexture);
                    }
                    else
                    {
                        _mirrorDisplay.SetBackgroundColor(backgroundColor);
                    }
                    break;
            }
        }

        public void SetMirrorPosition(Vector3 position)
        {
            if (_mirrorGameObject != null)
                _mirrorGameObject.transform.position = position;
        }

        public void SetMirrorRotation(Quaternion rotation)
        {
            if (_mirrorGameObject != null)
                _mirrorGameObject.transform.rotation = rotation;
        }

        public void SetBackgroundColor(Color color)
        {
            // Only the type is recorded here; the color is kept by the display, so backgroundColor
            // keeps its inspector value.
            backgroundType = MirrorCamera.BackgroundType.Color;
            if (_mirrorDisplay != null)
            {
                _mirrorDisplay.SetBackgroundColor(color);
            }
        }

        public void SetBackgroundTexture(Texture texture)
        {
            backgroundType = MirrorCamera.BackgroundType.Texture;
            if (_mirrorDisplay != null)
            {
                _mirrorDisplay.SetBackgroundTexture(texture);
            }
        }

        public void SetExternalRenderTexture(RenderTexture renderTexture)
        {
            if (_mirrorDisplay != null)
            {
                _mirrorDisplay.SetExternalRenderTexture(renderTexture);
            }
        }

        public RenderTexture GetMirrorTexture()
        {
            return _mirrorDisplay != null ? _mirrorDisplay.GetMirrorTexture() : null;
        }

        /// <summary>
        /// Needed because the mirror object is not a child of this one and would otherwise outlive
        /// this component.
        /// </summary>
        void OnDestroy()
        {
            if (_mirrorGameObject != null)
            {
                Destroy(_mirrorGameObject);
            }
        }
    }
}
