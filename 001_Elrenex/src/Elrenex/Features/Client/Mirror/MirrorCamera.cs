/*
 * Renders a second camera's view into a render texture to form a mirror image, drawing only the
 * avatar, grabbable and HiddenMesh layers over a solid colour or a textured backdrop quad.
 * Initialize must run first. It stores the mirror plane and the main camera, configures the
 * serialized camera, and picks an external or self-made texture before setting the culling mask
 * and background. The public setters can later swap the target texture or the background. A
 * self-made texture and any backdrop quad and material belong to this component and are destroyed
 * in OnDestroy, while an external texture is left to whoever supplied it.
 */
using UnityEngine;

namespace Elrenex.Features.Client.Mirror
{
    public class MirrorCamera : MonoBehaviour
    {
        /// <summary>
        /// Must be assigned before Initialize: no camera is created here, and CreateMirrorCamera
        /// dereferences it without a null check.
        /// </summary>
        [Header("Camera Settings")] [SerializeField]
        private Camera mirrorCamera;

        /// <summary>
        /// Used only when no external texture is given, producing for example a square 1024 by 1024
        /// ARGB32 image with a 24-bit depth buffer.
        /// </summary>
        [SerializeField] private int textureWidth = 1024;
        [SerializeField] private int textureHeight = 1024;
        /// <summary>
        /// When non-null, CreateRenderTexture skips creating a texture and CleanupResources skips
        /// destroying it.
        /// </summary>
        [SerializeField] private RenderTexture externalRenderTexture;
        [SerializeField] private Color backgroundColor = new Color(0.3f, 0.3f, 0.3f);

        [Header("Background Settings")] [SerializeField]
        private BackgroundType backgroundType = BackgroundType.Color;

        [SerializeField] private Texture backgroundTexture;

        /// <summary>
        /// The default 1 &lt;&lt; 6 selects layer 6 alone; Initialize overwrites it with the
        /// caller's mask.
        /// </summary>
        [Header("Avatar Layer")] [SerializeField]
        private LayerMask avatarLayer = 1 << 6;

        [Header("Grabable Layer")] [SerializeField]
        private LayerMask grabableLayer = 0 << 7;

        public enum BackgroundType
        {
            Color,
            Texture
        }

        /// <summary>
        /// The texture the camera actually draws into, either the external one or one created here.
        /// </summary>
        private RenderTexture _renderTexture;
        private Transform _mirrorPlane;
        private Camera _mainCamera;
        private GameObject _backgroundQuad;
        private Material _backgroundMaterial;

        private void OnDestroy()
        {
            CleanupResources();
        }

        public void Initialize(Transform mirrorPlaneTransform, LayerMask avatarLayerMask,
            RenderTexture externalRT = null)
        {
            _mirrorPlane = mirrorPlaneTransform;
            avatarLayer = avatarLayerMask;
            externalRenderTexture = externalRT;
            // Camera.main is read once here; the reflection helpers return early if it was null at
            // this point.
            _mainCamera = Camera.main;
            CreateMirrorCamera();

            if (externalRenderTexture != null)
            {
                _renderTexture = externalRenderTexture;
            }
            else
            {
                CreateRenderTexture();
            }

            // Assigned only after the texture choice above, so the camera targets whichever
            // texture was settled on.
            mirrorCamera.targetTexture = _renderTexture;

            SetupCameraLayers();
            SetupBackground();
        }


        /// <summary>
        /// Configures rather than creates: a solid-colour clear and a depth of -100 make this
        /// camera render before cameras of higher depth, such as a default main camera at -1.
        /// </summary>
        private void CreateMirrorCamera()
        {
            mirrorCamera.clearFlags = CameraClearFlags.SolidColor;
            mirrorCamera.backgroundColor = backgroundColor;

            mirrorCamera.depth = -100;
        }

        private void CreateRenderTexture()
        {
            // Returning here keeps an external texture from being replaced by a self-made one.
            if (externalRenderTexture != null)
                return;
            
            if (_renderTexture != null)
            {
                // The previous self-made texture is destroyed first so repeated calls do not pile
                // up GPU textures.
                Destroy(_renderTexture);
            }

            _renderTexture = new RenderTexture(textureWidth, textureHeight, 24, RenderTextureFormat.ARGB32);
            _renderTexture.name = "MirrorRenderTexture";
            _renderTexture.filterMode = FilterMode.Bilinear;
        }

        private void SetupCameraLayers()
        {
            if (mirrorCamera != null)
            {
                int avatarLayerValue = avatarLayer.value;
                int grabableLayerValue = grabableLayer.value;
                // HiddenMesh joins the mask because the backdrop quad is put on that layer;
                // without it the quad would not appear in the mirror.
                int hiddenMeshLayer = 1 << LayerMask.NameToLayer("HiddenMesh");
                mirrorCamera.cullingMask = avatarLayerValue | hiddenMeshLayer | grabableLayerValue;
                Debug.Log($"Mirror camera culling mask: Avatar + HiddenMesh layers");
            }
        }

        private void SetupBackground()
        {
            switch (backgroundType)
            {
                case BackgroundType.Color:
                    mirrorCamera.clearFlags = CameraClearFlags.SolidColor;
                    mirrorCamera.backgroundColor = backgroundColor;
                    break;

                case BackgroundType.Texture:
                    SetupTextureBackground();
                    break;
            }
        }

        private void SetupTextureBackground()
        {
            if (backgroundTexture == null)
            {
                Debug.LogWarning("Background texture is not assigned, falling back to color");
                mirrorCamera.clearFlags = CameraClearFlags.SolidColor;
                mirrorCamera.backgroundColor = backgroundColor;
                return;
            }

            // The black clear colour only shows where the backdrop quad does not cover the view.
            mirrorCamera.clearFlags = CameraClearFlags.SolidColor;
            mirrorCamera.backgroundColor = Color.black;

            // Each call replaces the previous quad under the camera.
            CreateBackgroundQuad();

            Debug.Log($"Background texture set: {backgroundTexture.name}");
        }

        private void CreateBackgroundQuad()
        {
            DestroyBackgroundQuad();
            GameObject backgroundQuad = GameObject.CreatePrimitive(PrimitiveType.Quad);
            _backgroundQuad = backgroundQuad;
            backgroundQuad.name = "BackgroundQuad";
            backgroundQuad.transform.SetParent(mirrorCamera.transform);
            // Fifty units ahead with 100-unit sides puts the quad's edges 50 units off-axis, a 45
            // degree half-angle, so it fills a perspective view of up to 90 degrees vertical field
            // of view.
            backgroundQuad.transform.localPosition = new Vector3(0, 0, 50);
            backgroundQuad.transform.localRotation = Quaternion.identity;
            backgroundQuad.transform.localScale = new Vector3(100f, 100f, 1f);

            backgroundQuad.layer = LayerMask.NameToLayer("HiddenMesh");

            Collider collider = backgroundQuad.GetComponent<Collider>();
            if (collider != null)
            {
                // The primitive's collider is removed so the backdrop takes no part in physics or
                // raycasts.
                Destroy(collider);
            }

            Renderer renderer = backgroundQuad.GetComponent<Renderer>();
            if (renderer != null)
            {
                // Each quad gets its own material, tracked in _backgroundMaterial so
                // DestroyBackgroundQuad can free it; the texture goes into the URP Unlit base map
                // slot.
                Material backgroundMaterial = new Material(Shader.Find("Universal Render Pipeline/Unlit"));
                backgroundMaterial.SetTexture("_BaseMap", backgroundTexture);
                renderer.material = backgroundMaterial;
                _backgroundMaterial = backgroundMaterial;
            }

            Debug.Log("Background quad created with texture");
        }

        private void DestroyBackgroundQuad()
        {
            if (_backgroundQuad != null)
            {
                Destroy(_backgroundQuad);
                _backgroundQuad = null;
            }

            if (_backgroundMaterial != null)
            {
                Destroy(_backgroundMaterial);
                _backgroundMaterial = null;
            }
        }

        public RenderTexture GetRenderTexture()
        {
            return _renderTexture;
        }

        /// <summary>
        /// Marks the texture as external, so CleanupResources will not destroy it, and retargets
        /// the camera immediately if there is one.
        /// </summary>
        public void SetExternalRenderTexture(RenderTexture renderTexture)
        {
            externalRenderTexture = renderTexture;
            _renderTexture = renderTexture;
            if (mirrorCamera != null)
            {
                mirrorCamera.targetTexture = renderTexture;
            }
        }

        public Camera GetMirrorCamera()
        {
            return mirrorCamera;
        }

        /// <summary>
        /// Switching to colour removes any backdrop quad. Every path already leaves clearFlags at
        /// SolidColor, so only the colour needs setting.
        /// </summary>
        public void SetBackgroundColor(Color color)
        {
            backgroundColor = color;
            backgroundType = BackgroundType.Color;
            DestroyBackgroundQuad();
            if (mirrorCamera != null)
            {
                mirrorCamera.backgroundColor = color;
            }
        }

        public void SetBackgroundTexture(Texture texture)
        {
            backgroundTexture = texture;
            // Switching to texture mode here lasts until a later SetBackgroundColor switches back
            // to colour.
            backgroundType = BackgroundType.Texture;
            SetupBackground();
        }

        /// <summary>
        /// Places the camera on the line through the plane centre along its forward axis, mirrored
        /// to the far side: plane at the origin facing +Z, main camera at (1, 2, 3) gives distance
        /// 3 and position (0, 0, -3).
        /// </summary>
        private void UpdateCameraPosition()
        {
            if (_mainCamera == null || _mirrorPlane == null)
                return;

            Vector3 mainCameraPos = _mainCamera.transform.position;

            Vector3 mirrorPlanePos = _mirrorPlane.position;
            Vector3 mirrorPlaneForward = _mirrorPlane.forward;

            // Calculate distance from main camera to mirror plane along mirror plane forward direction
            float distanceAlongForward = Vector3.Dot(mainCameraPos - mirrorPlanePos, mirrorPlaneForward);

            // Use plane's forward direction and reflect along plane center
            Vector3 reflectedCameraPos = mirrorPlanePos - mirrorPlaneForward * distanceAlongForward;

            mirrorCamera.transform.position = reflectedCameraPos;
        }

        /// <summary>
        /// Turns the camera by the yaw between the plane's forward and the main camera's direction
        /// flattened to the plane's height. Example: plane at the origin facing +Z, camera at (1,
        /// 5, 1) gives direction (1, 0, 1) and a yaw of -45 degrees on top of the plane's rotation.
        /// </summary>
        private void UpdateCameraRotation()
        {
            if (_mainCamera == null || _mirrorPlane == null)
                return;

            Vector3 mainCameraPos = _mainCamera.transform.position;
            Vector3 mirrorPlanePos = _mirrorPlane.position;
            Vector3 mirrorPlaneUp = _mirrorPlane.up;
            Vector3 mirrorPlaneForward = _mirrorPlane.forward;

            Vector3 toMainCamera = new Vector3(mainCameraPos.x, mirrorPlanePos.y, mainCameraPos.z) - mirrorPlanePos;
            float angleY = Vector3.SignedAngle(toMainCamera, mirrorPlaneForward, mirrorPlaneUp);

            mirrorCamera.transform.rotation = _mirrorPlane.rotation * Quaternion.Euler(0, angleY, 0);
        }

        private void CleanupResources()
        {
            DestroyBackgroundQuad();

            // Only a self-made texture is destroyed here; an external one remains its supplier's
            // to release.
            if (_renderTexture != null && externalRenderTexture == null)
            {
                Destroy(_renderTexture);
            }
        }
    }
}
