// Stand-in for UnityEngine.Camera: a view with its projection settings; nothing is drawn.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                // The enabled flag is not checked, so a disabled camera can be returned; Unity
                // gives the first enabled camera tagged MainCamera.
                foreach (var camera in FindObjectsOfType<Camera>())
                    if (camera.CompareTag("MainCamera")) return camera;
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float aspect { get; set; } = 16f / 9f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        /// <summary>
        /// Draws nothing, unlike Unity, which renders the camera's view.
        /// </summary>
        public void Render() { }

        /// <summary>
        /// Always uses the perspective formula, even when orthographic is set; Unity maps through
        /// the orthographic projection in that case.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = transform.InverseTransformPoint(position);
            if (local.z == 0f) return new Vector3(0.5f, 0.5f, 0f);
            var tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(0.5f + local.x / (local.z * tan * aspect) * 0.5f, 0.5f + local.y / (local.z * tan) * 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var local = new Vector3((position.x - 0.5f) * 2f * position.z * tan * aspect, (position.y - 0.5f) * 2f * position.z * tan, position.z);
            return transform.TransformPoint(local);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            var world = ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, 1f));
            return new Ray(transform.position, world - transform.position);
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            var world = ViewportToWorldPoint(new Vector3(position.x, position.y, 1f));
            return new Ray(transform.position, world - transform.position);
        }

        /// <summary>
        /// Always main here; Unity gives the camera that is currently rendering.
        /// </summary>
        public static Camera current => main;
        public static Camera[] allCameras => System.Array.FindAll(FindObjectsOfType<Camera>(), c => c.enabled);
        public static int allCamerasCount => allCameras.Length;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public int targetDisplay { get; set; }
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public bool useOcclusionCulling { get; set; } = true;
        public DepthTextureMode depthTextureMode { get; set; }
        public StereoTargetEyeMask stereoTargetEye { get; set; } = StereoTargetEyeMask.Both;
        public bool stereoEnabled => false;
        public float[] layerCullDistances { get; set; } = new float[32];
        public int eventMask { get; set; } = -1;
        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1, 1, -1)) * transform.worldToLocalMatrix;
        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;
        public Matrix4x4 projectionMatrix
        {
            get => orthographic ? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane)
                                : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            // Ignored, unlike Unity, where setting it gives the camera a custom projection until
            // ResetProjectionMatrix.
            set { }
        }
        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
        public void ResetProjectionMatrix() { }
        public void ResetAspect() { }
        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane; orthographic = other.orthographic;
            orthographicSize = other.orthographicSize; cullingMask = other.cullingMask; backgroundColor = other.backgroundColor; clearFlags = other.clearFlags; depth = other.depth;
        }
    }
}
