/*
 * Renders a MirrorCamera's output onto a quad. At Start it gives the quad a new URP Unlit material
 * and initializes the camera with this transform, a culling mask from the Player-tagged object's
 * layer, and any external RenderTexture. It then binds the camera's texture to the material's
 * _BaseMap and applies the chosen background. The public setters store their value and also
 * forward it to the camera, so values set before Start are still picked up by InitializeDisplay.
 * OnDestroy releases the material this component created.
 */
using UnityEngine;

namespace Elrenex.Features.Client.Mirror
{
    public class MirrorDisplay : MonoBehaviour
    {
        [Header("Components References")]
        [SerializeField]
        private Renderer mirrorQuadRenderer;

        [SerializeField]
        private MirrorCamera mirrorCamera;

        [Header("Background Settings")]
        [SerializeField]
        private Color backgroundColor = new Color(0.3f, 0.3f, 0.3f, 1f);

        [SerializeField]
        private MirrorCamera.BackgroundType backgroundType;

        [SerializeField]
        private Texture backgroundTexture = null;

        /// <summary>
        /// Created in InitializeDisplay and owned by this component; OnDestroy destroys it.
        /// </summary>
        private Material _mirrorMaterial;
        /// <summary>
        /// Set only through SetExternalRenderTexture, and read once when the camera is initialized.
        /// </summary>
        private RenderTexture _externalRenderTexture;

        void Start()
        {
            InitializeDisplay();
        }

        private void InitializeDisplay()
        {

            // Either missing reference stops setup entirely, leaving no material and an
            // uninitialized camera.
            if (mirrorQuadRenderer == null)
            {
                Debug.LogError("Mirror Quad Renderer is not assigned! Create a Quad with Renderer in the prefab.");
                return;
            }

            if (mirrorCamera == null)
            {
                Debug.LogError("Mirror Camera is not assigned! Add MirrorCamera component to child in the prefab.");
                return;
            }

            _mirrorMaterial = new Material(Shader.Find("Universal Render Pipeline/Unlit"));
            mirrorQuadRenderer.material = _mirrorMaterial;

            // Holds a layer index, not a bit mask, until it is shifted below. With no
            // Player-tagged object the Default layer (index 0) gives a mask of 1 << 0 = 1, while a
            // player on layer 8 gives 1 << 8 = 256.
            LayerMask playerLayerMask = LayerMask.NameToLayer("Default");

            GameObject player = GameObject.FindWithTag("Player");
            if (player != null)
            {
                playerLayerMask = LayerMask.NameToLayer(LayerMask.LayerToName(player.layer));
            }

            // Must come before UpdateMaterialTexture, which reads the texture the camera holds
            // once initialized.
            mirrorCamera.Initialize(transform, 1 << playerLayerMask, _externalRenderTexture);
            UpdateMaterialTexture();

            ApplyBackground();
            Debug.Log("Mirror Display initialized successfully!");
        }

        private void UpdateMaterialTexture()
        {
            // Does nothing until both the camera and the material exist, or while the camera has
            // no texture, so calls made before Start change nothing.
            if (mirrorCamera != null && _mirrorMaterial != null)
            {
                RenderTexture mirrorTexture = mirrorCamera.GetRenderTexture();
                if (mirrorTexture != null)
                {
                    _mirrorMaterial.SetTexture("_BaseMap", mirrorTexture);
                    Debug.Log("Mirror material linked to RenderTexture: " + mirrorTexture.name);
                }
            }
        }

        private void ApplyBackground()
        {
            // With the Texture type but no texture assigned, this falls back to the color. Any
            // other enum value leaves the camera unchanged.
            switch (backgroundType)
            {
                case MirrorCamera.BackgroundType.Color:
                    mirrorCamera.SetBackgroundColor(backgroundColor);
                    break;
                case MirrorCamera.BackgroundType.Texture:
                    if (backgroundTexture != null)
                    {
                        mirrorCamera.SetBackgroundTexture(backgroundTexture);
                    }
                    else
                    {
                        mirrorCamera.SetBackgroundColor(backgroundColor);
                    }
                    break;
            }
        }

        /// <summary>
        /// Before Start the texture is only stored for Initialize. After Start the material is
        /// rebound to whatever texture the camera then returns.
        /// </summary>
        public void SetExternalRenderTexture(RenderTexture renderTexture)
        {
            _externalRenderTexture = renderTexture;
            if (mirrorCamera != null)
            {
                mirrorCamera.SetExternalRenderTexture(renderTexture);
            }
            UpdateMaterialTexture();
        }

        public void SetBackgroundColor(Color color)
        {
            backgroundColor = color;
            // Also records the type, so the ApplyBackground call in InitializeDisplay keeps this
            // choice if it runs later.
            backgroundType = MirrorCamera.BackgroundType.Color;
            if (mirrorCamera != null)
            {
                mirrorCamera.SetBackgroundColor(color);
            }
        }

        public void SetBackgroundTexture(Texture texture)
        {
            backgroundTexture = texture;
            backgroundType = MirrorCamera.BackgroundType.Texture;
            if (mirrorCamera != null)
            {
                mirrorCamera.SetBackgroundTexture(texture);
            }
        }

        public RenderTexture GetMirrorTexture()
        {
            return mirrorCamera != null ? mirrorCamera.GetRenderTexture() : null;
        }

        /// <summary>
        /// Only the material is destroyed here; render textures are not released.
        /// </summary>
        void OnDestroy()
        {
            if (_mirrorMaterial != null)
            {
                Destroy(_mirrorMaterial);
            }
        }
    }
}
