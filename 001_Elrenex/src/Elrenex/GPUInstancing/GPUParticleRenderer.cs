/*
 * Sets up a MeshRenderer whose particles are simulated by a shader. It makes sure a MeshFilter and
 * MeshRenderer exist, builds a quad mesh with one slot per particle through
 * GPUParticleMeshBuilder, creates or reuses a material, and copies the inspector settings into
 * matching material properties. OnEnable, OnValidate, ForceInitialize and ApplyPreset all run the
 * same three steps in the same order. EnsureComponents comes first because the rebuild writes into
 * the filter and renderer; ApplyToRenderer comes last because it needs the material the rebuild
 * produced. Nothing here runs per frame, so settings reach the GPU only through those entry
 * points.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Elrenex.GPUInstancing
{
    /// <summary>
    /// Lightweight GPU particle renderer. Draws N instanced quads via a quad mesh with
    /// per-vertex particle index, while the actual simulation runs entirely inside the
    /// vertex shader (shader ParticleOptimizerPro/GPUParticlesURP).
    /// 
    /// No CPU ticking, no ParticleSystem. Toggle the GameObject off to fully remove
    /// all simulation cost.
    /// </summary>
    [DisallowMultipleComponent]
    [ExecuteAlways]
    [AddComponentMenu("Particle Optimizer Pro/GPU Particle Renderer")]
    public partial class GPUParticleRenderer : MonoBehaviour
    {
        #region Properties ---------------------------------------------------------

        [Header("Core")]
        [Min(1)] public int maxParticles = 5000;
        [Min(0f)] public float emissionRate = 150f;
        [Min(0.01f)] public float startLifetime = 1.5f;
        [Min(0f)] public float startSpeed = 1.5f;
        [Min(0f)] public float startSize = 0.15f;
        public Color startColor = Color.white;

        [Header("System")]
        public bool loop = true;
        [Min(0f)] public float duration = 5f;
        public int randomSeed = 1;
        /// <summary>
        /// Not clamped anywhere, unlike the core settings; sent as-is to _TimeScale.
        /// </summary>
        public float timeScale = 1f;

        [Header("Over Lifetime (Baked Textures)")]
        public bool useColorOverLifetime = false;
        /// <summary>
        /// Filled by ApplyPreset from the preset's gradient when its flag is on; otherwise whatever
        /// is assigned here, null included, is passed to _ColorOverLifetimeTex.
        /// </summary>
        public Texture2D colorOverLifetimeTex;
        public bool useSizeOverLifetime = false;
        public Texture2D sizeOverLifetimeTex;

        [Header("Rendering")]
        public Material materialOverride;
        public Texture2D mainTexture;
        [Min(0f)] public float softFade = 0f;
        public bool castShadows = false;
        public bool receiveShadows = true;

        [Header("Shape")]
        public ShapeType shape = ShapeType.Sphere;
        public float sphereRadius = 0.1f;
        public float coneAngle = 25f;
        public float coneRadius = 0.05f;
        public Vector3 boxSize = Vector3.one;

        [Header("Bounds")]
        public bool autoBounds = true;
        public Vector3 boundsCenter = Vector3.zero;
        public Vector3 boundsSize = Vector3.one * 20f;

        [Header("Debug")]
        public bool showGizmos = false;

        #endregion

        #region Internal State ---------------------------------------------------

        /// <summary>
        /// Generated mesh owned by this component; RebuildIfNeeded destroys the old one before
        /// building a replacement and compares its vertexCount against maxParticles * 4 to detect a
        /// size change.
        /// </summary>
        [SerializeField, HideInInspector] private Mesh _mesh;
        [SerializeField, HideInInspector] private Material _materialInstance;
        private MeshFilter _meshFilter;
        private MeshRenderer _meshRenderer;

        private const string DefaultShaderPath = "ParticleOptimizerPro/GPUParticlesURP";

        private static readonly int PID_MaxParticles = Shader.PropertyToID("_MaxParticles");
        private static readonly int PID_EmissionRate = Shader.PropertyToID("_EmissionRate");
        private static readonly int PID_StartLifetime = Shader.PropertyToID("_StartLifetime");
        private static readonly int PID_StartSpeed = Shader.PropertyToID("_StartSpeed");
        private static readonly int PID_StartSize = Shader.PropertyToID("_StartSize");
        private static readonly int PID_StartColor = Shader.PropertyToID("_StartColor");
        private static readonly int PID_Loop = Shader.PropertyToID("_Loop");
        private static readonly int PID_Duration = Shader.PropertyToID("_Duration");
        private static readonly int PID_RandomSeed = Shader.PropertyToID("_RandomSeed");
        private static readonly int PID_TimeScale = Shader.PropertyToID("_TimeScale");
        private static readonly int PID_UseColorOverLifetime = Shader.PropertyToID("_UseColorOverLifetime");
        private static readonly int PID_ColorOverLifetimeTex = Shader.PropertyToID("_ColorOverLifetimeTex");
        private static readonly int PID_UseSizeOverLifetime = Shader.PropertyToID("_UseSizeOverLifetime");
        private static readonly int PID_SizeOverLifetimeTex = Shader.PropertyToID("_SizeOverLifetimeTex");
        private static readonly int PID_MainTex = Shader.PropertyToID("_MainTex");
        private static readonly int PID_ShapeType = Shader.PropertyToID("_ShapeType");
        private static readonly int PID_SphereRadius = Shader.PropertyToID("_SphereRadius");
        private static readonly int PID_ConeAngle = Shader.PropertyToID("_ConeAngle");
        private static readonly int PID_ConeRadius = Shader.PropertyToID("_ConeRadius");
        private static readonly int PID_BoxSize = Shader.PropertyToID("_BoxSize");

        #endregion

        #region Unity Lifecycle --------------------------------------------------

        /// <summary>
        /// Unity calls this when the component is added or reset; only core and bounds fields are
        /// restored, so shape, over-lifetime, rendering options and timeScale keep their current
        /// values.
        /// </summary>
        private void Reset()
        {
            // Safe defaults that are visible immediately when the component is added.
            maxParticles = 5000;
            emissionRate = 150f;
            startLifetime = 1.5f;
            startSpeed = 1.5f;
            startSize = 0.15f;
            startColor = Color.white;
            loop = true;
            duration = 5f;
            randomSeed = 1;
            autoBounds = true;
            boundsSize = Vector3.one * 20f;
        }

        /// <summary>
        /// Forced rebuild: each enable builds a new mesh and passes the existing material through
        /// CreateOrUpdateMaterial again.
        /// </summary>
        private void OnEnable()
        {
            EnsureComponents();
            RebuildIfNeeded(force: true);
            ApplyToRenderer();
        }

        /// <summary>
        /// Leaves the mesh and material in place; the forced rebuild in the next OnEnable destroys
        /// and replaces the mesh.
        /// </summary>
        private void OnDisable()
        {
            // Do NOT destroy the mesh/material in play mode — the renderer is cheap and
            // re-attaching is fast. Editor disable/enable will also trigger OnEnable again.
        }

        /// <summary>
        /// Runs after inspector edits with force false, so the mesh is rebuilt only when
        /// maxParticles changed and the material only when missing, while every uniform is still
        /// re-sent.
        /// </summary>
        private void OnValidate()
        {
            EnsureComponents();
            RebuildIfNeeded(force: false);
            ApplyToRenderer();
        }

        #endregion

        #region Public API -------------------------------------------------------

        /// <summary>Rebuild mesh & apply runtime parameters. Safe to call from Editor scripts.</summary>
        public void ForceInitialize()
        {
            // Same sequence as OnEnable; ApplyPreset ends here so a changed maxParticles always
            // gets a fresh mesh.
            EnsureComponents();
            RebuildIfNeeded(force: true);
            ApplyToRenderer();
        }

        /// <summary>Apply a preset asset onto this renderer.</summary>
        public void ApplyPreset(GPUParticlePreset preset)
        {
            // A null preset leaves every field untouched and skips initialization.
            if (preset == null) return;
            maxParticles = preset.maxParticles;
            emissionRate = preset.emissionRate;
            startLifetime = preset.startLifetime;
            startSpeed = preset.startSpeed;
            startSize = preset.startSize;
            startColor = preset.startColor;
            loop = preset.loop;
            duration = preset.duration;
            randomSeed = preset.randomSeed;
            useColorOverLifetime = preset.useColorOverLifetime;
            useSizeOverLifetime = preset.useSizeOverLifetime;
            shape = preset.shape;
            sphereRadius = preset.sphereRadius;
            coneAngle = preset.coneAngle;
            coneRadius = preset.coneRadius;
            boxSize = preset.boxSize;

            // Textures are baked at 256 samples only when the flag is on; with the flag off the
            // previous texture field is kept, but the shader receives the flag as 0.
            if (useColorOverLifetime)
            {
                colorOverLifetimeTex = GPUParticleCurveBaker.BakeGradient(preset.colorOverLifetime, 256);
            }
            if (useSizeOverLifetime)
            {
                sizeOverLifetimeTex = GPUParticleCurveBaker.BakeCurve(preset.sizeOverLifetime, 256);
            }
            // Runs after all fields are copied so the clamps, mesh size and uniforms see the
            // preset values together.
            ForceInitialize();
        }

        #endregion

        #region Internal Setup ---------------------------------------------------

        /// <summary>
        /// Cached reference first, then GetComponent, then AddComponent, so a missing MeshFilter or
        /// MeshRenderer is created on this GameObject the first time any entry point runs.
        /// </summary>
        private void EnsureComponents()
        {
            if (_meshFilter == null)
            {
                _meshFilter = GetComponent<MeshFilter>();
            }
            if (_meshFilter == null)
            {
                _meshFilter = gameObject.AddComponent<MeshFilter>();
            }
            if (_meshRenderer == null)
            {
                _meshRenderer = GetComponent<MeshRenderer>();
            }
            if (_meshRenderer == null)
            {
                _meshRenderer = gameObject.AddComponent<MeshRenderer>();
            }
        }

        private void RebuildIfNeeded(bool force)
        {
            // Clamp values.
            maxParticles = Mathf.Clamp(maxParticles, 1, 200000);
            // Inspector [Min] attributes only limit inspector input, so values set from code or a
            // preset are corrected here before the mesh is sized.
            emissionRate = Mathf.Max(0f, emissionRate);
            startLifetime = Mathf.Max(0.01f, startLifetime);
            startSize = Mathf.Max(0f, startSize);
            duration = Mathf.Max(0f, duration);

            // Mesh: rebuild if missing or count changed.
            if (force || _mesh == null || _mesh.vertexCount != maxParticles * 4)
            {
                // Example: raising maxParticles from 5000 to 6000 makes vertexCount 20000 differ
                // from the expected 24000, so the old mesh is destroyed; DestroyImmediate is used
                // outside play mode because Destroy is not allowed there.
                if (_mesh != null)
                {
                    if (Application.isPlaying) Destroy(_mesh);
                    else DestroyImmediate(_mesh);
                }
                _mesh = GPUParticleMeshBuilder.BuildQuadMesh(maxParticles);
                // The filter must point at the new mesh, otherwise it keeps referencing the
                // destroyed one.
                _meshFilter.sharedMesh = _mesh;
            }

            // Material: create instance if missing or forced.
            if (_materialInstance == null | force)
            {
                // Non-forced calls keep an existing instance; forced calls hand the current
                // instance back so it is reused when its shader still matches.
                _materialInstance = CreateOrUpdateMaterial(_materialInstance);
                _meshRenderer.sharedMaterial = _materialInstance;
            }

            // Bounds
            if (autoBounds && _mesh != null)
            {
                // Applied after any rebuild so a freshly built mesh also gets the configured
                // bounds instead of the builder's default.
                _mesh.bounds = new Bounds(boundsCenter, boundsSize);
            }
        }

        private Material CreateOrUpdateMaterial(Material existing)
        {
            Shader shader;
            // An override is returned unchanged and never copied; a shader mismatch only logs a
            // warning, and if the required shader cannot be found no check is made.
            if (materialOverride != null)
            {
                // When using a custom override material, verify it uses the required shader.
                var requiredShader = Shader.Find(DefaultShaderPath);
                if (requiredShader != null && materialOverride.shader != requiredShader)
                {
                    Debug.LogWarning($"[GPUParticleRenderer] Material Override on '{gameObject.name}' is not using " +
                        $"the required shader '{DefaultShaderPath}'. Current shader: '{materialOverride.shader.name}'. " +
                        $"Particles may not render correctly. Please create a material with the '{DefaultShaderPath}' shader.", this);
                }
                return materialOverride;
            }

            shader = Shader.Find(DefaultShaderPath);
            // With the particle shader missing, the error is logged and URP Unlit is used instead,
            // so later HasProperty checks set only what that shader declares.
            if (shader == null)
            {
                Debug.LogError("[GPUParticleRenderer] Cannot find shader 'ParticleOptimizerPro/GPUParticlesURP'. Make sure ParticleOptimizerPro shaders are imported correctly.", this);
                // Fallback: use URP unlit so the component still compiles in the editor.
                shader = Shader.Find("Universal Render Pipeline/Unlit");
            }

            Material mat = existing;
            // A new material is made only when none exists or its shader differs, for example
            // after the fallback was used and the particle shader is later found; otherwise the
            // same instance is updated in place.
            if (mat == null || mat.shader != shader)
            {
                mat = new Material(shader);
                mat.name = "GPUParticlesURP_Mat (Instance)";
            }

            if (mainTexture != null && mat.HasProperty(PID_MainTex))
            {
                mat.SetTexture(PID_MainTex, mainTexture);
            }

            mat.enableInstancing = true;
            return mat;
        }

        private void ApplyToRenderer()
        {
            if (_meshRenderer == null) return;

            _meshRenderer.shadowCastingMode = castShadows ? ShadowCastingMode.On : ShadowCastingMode.Off;
            _meshRenderer.receiveShadows = receiveShadows;

            var mat = materialOverride != null ? materialOverride : _materialInstance;
            if (mat == null) return;

            // Push uniforms
            if (mat.HasProperty(PID_MaxParticles)) mat.SetFloat(PID_MaxParticles, maxParticles);
            // Every write is guarded by HasProperty so a shader lacking a property is skipped
            // silently; booleans are sent as 1 or 0 and integers as floats.
            if (mat.HasProperty(PID_EmissionRate)) mat.SetFloat(PID_EmissionRate, emissionRate);
            if (mat.HasProperty(PID_StartLifetime)) mat.SetFloat(PID_StartLifetime, startLifetime);
            if (mat.HasProperty(PID_StartSpeed)) mat.SetFloat(PID_StartSpeed, startSpeed);
            if (mat.HasProperty(PID_StartSize)) mat.SetFloat(PID_StartSize, startSize);
            if (mat.HasProperty(PID_StartColor)) mat.SetColor(PID_StartColor, startColor);
            if (mat.HasProperty(PID_Loop)) mat.SetFloat(PID_Loop, loop ? 1f : 0f);
            if (mat.HasProperty(PID_Duration)) mat.SetFloat(PID_Duration, duration);
            if (mat.HasProperty(PID_RandomSeed)) mat.SetFloat(PID_RandomSeed, randomSeed);
            if (mat.HasProperty(PID_TimeScale)) mat.SetFloat(PID_TimeScale, timeScale);

            if (mat.HasProperty(PID_UseColorOverLifetime)) mat.SetFloat(PID_UseColorOverLifetime, useColorOverLifetime ? 1f : 0f);
            if (mat.HasProperty(PID_ColorOverLifetimeTex)) mat.SetTexture(PID_ColorOverLifetimeTex, colorOverLifetimeTex);
            if (mat.HasProperty(PID_UseSizeOverLifetime)) mat.SetFloat(PID_UseSizeOverLifetime, useSizeOverLifetime ? 1f : 0f);
            if (mat.HasProperty(PID_SizeOverLifetimeTex)) mat.SetTexture(PID_SizeOverLifetimeTex, sizeOverLifetimeTex);

            // The enum's integer value is sent as a float, so reordering ShapeType members changes
            // which shape number the shader receives.
            if (mat.HasProperty(PID_ShapeType)) mat.SetFloat(PID_ShapeType, (int)shape);
            if (mat.HasProperty(PID_SphereRadius)) mat.SetFloat(PID_SphereRadius, sphereRadius);
            if (mat.HasProperty(PID_ConeAngle)) mat.SetFloat(PID_ConeAngle, coneAngle);
            if (mat.HasProperty(PID_ConeRadius)) mat.SetFloat(PID_ConeRadius, coneRadius);
            if (mat.HasProperty(PID_BoxSize)) mat.SetVector(PID_BoxSize, boxSize);
            if (mainTexture != null && mat.HasProperty(PID_MainTex)) mat.SetTexture(PID_MainTex, mainTexture);

            // Reassigned so the renderer picks up an override set after the last rebuild, since
            // RebuildIfNeeded only swaps materials when forced or missing.
            _meshRenderer.sharedMaterial = mat;
        }

        #endregion
    }
}
