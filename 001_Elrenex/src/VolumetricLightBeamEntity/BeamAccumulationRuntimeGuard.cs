/*
 * Keeps the experimental accumulation mode within bounds at runtime. Once per second it raises
 * several tuning values to their floors and logs a diagnostics line. It also drops the mode back
 * to LegacyOnly whenever the URP feature composite is not in use. A hidden component is created
 * automatically after the first scene loads and persists across scene changes. The settings it
 * reads and changes live in the static BeamAccumulationDebugRuntime.
 */
using UnityEngine;

namespace VolumetricLightBeamEntity
{
    public sealed class BeamAccumulationRuntimeGuard : MonoBehaviour
    {
        private float m_NextCheckTime;
        private bool m_HasWarned;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Bootstrap()
        {
            // Skips creation when a guard is already found in the scene.
            if (FindFirstObjectByType<BeamAccumulationRuntimeGuard>() != null)
            {
                return;
            }

            GameObject go = new GameObject("VLBE_AccumulationRuntimeGuard");
            DontDestroyOnLoad(go);
            // HideAndDontSave keeps the object out of the hierarchy and out of saved scenes, and
            // DontDestroyOnLoad keeps it alive across scene loads.
            go.hideFlags = HideFlags.HideAndDontSave;
            go.AddComponent<BeamAccumulationRuntimeGuard>();
        }

        private void Update()
        {
            // Unscaled time keeps the once-per-second check running even when Time.timeScale is
            // zero.
            if (Time.unscaledTime < m_NextCheckTime)
            {
                return;
            }

            m_NextCheckTime = Time.unscaledTime + 1f;

            // Clamping and logging run before the fallback decision. A check that ends by
            // switching to LegacyOnly has therefore already clamped the values and written one
            // diagnostics line.
            SanitizeRuntimeConfig();
            EmitDiagnosticsLog();
            if (BeamAccumulationDebugRuntime.renderMode == BeamExperimentalRenderMode.LegacyOnly)
            {
                m_HasWarned = false;
                return;
            }

            if (BeamAccumulationDebugRuntime.useUrpFeatureComposite)
            {
                m_HasWarned = false;
                return;
            }

            // m_HasWarned is cleared by any later check that finds LegacyOnly or an active URP
            // feature. So requesting accumulation again without the feature logs the error again.
            BeamAccumulationDebugRuntime.SetRenderMode(BeamExperimentalRenderMode.LegacyOnly);
            if (!m_HasWarned)
            {
                m_HasWarned = true;
                Debug.LogError("[VLBE] Accumulation mode requested but URP feature composite is not active in release build. Switched back to LegacyOnly for safety.");
            }
        }

        private static void SanitizeRuntimeConfig()
        {
            if (BeamAccumulationDebugRuntime.renderMode == BeamExperimentalRenderMode.LegacyOnly)
            {
                return;
            }

            if (BeamAccumulationDebugRuntime.useTemporal)
            {
                BeamAccumulationDebugRuntime.SetUseTemporal(false);
            }

            // Values below a floor are raised and higher values are left alone. For example, a
            // resolutionScale of 0.3 becomes 0.45, while 0.6 stays 0.6.
            if (BeamAccumulationDebugRuntime.resolutionScale < 0.45f)
            {
                BeamAccumulationDebugRuntime.SetResolutionScale(0.45f);
            }

            if (BeamAccumulationDebugRuntime.accumulationBeamStrength < 1.2f)
            {
                BeamAccumulationDebugRuntime.SetAccumulationBeamStrength(1.2f);
            }

            if (BeamAccumulationDebugRuntime.compositeStrength < 1.1f)
            {
                BeamAccumulationDebugRuntime.SetCompositeStrength(1.1f);
            }
        }

        private static void EmitDiagnosticsLog()
        {
            if (BeamAccumulationDebugRuntime.renderMode == BeamExperimentalRenderMode.LegacyOnly)
            {
                return;
            }

            // Writes a single line of beam counts, projection statistics, target size, camera
            // values and tuning values. Because of the one-second throttle, this is about one line
            // per second while accumulation is requested.
            Debug.Log(
                $"[VLBE/Diag] mode={BeamAccumulationDebugRuntime.renderMode} " +
                $"path={BeamAccumulationDebugRuntime.GetEffectiveCompositePathLabel()} urpFeature={BeamAccumulationDebugRuntime.useUrpFeatureComposite} " +
                $"beams={BeamAccumulationDebugRuntime.beamCount} uploaded={BeamAccumulationDebugRuntime.visibleUploadedBeamCount} " +
                $"projValid={BeamAccumulationDebugRuntime.projectionValidBeams} projInvalid={BeamAccumulationDebugRuntime.projectionInvalidBeams} " +
                $"projSafe={BeamAccumulationDebugRuntime.projectionSafeBeams} rejectUv={BeamAccumulationDebugRuntime.projectionRejectedByUv} rejectRadius={BeamAccumulationDebugRuntime.projectionRejectedByRadius} " +
                $"radiusUvMin={BeamAccumulationDebugRuntime.projectionRadiusUvMin:F5} radiusUvMax={BeamAccumulationDebugRuntime.projectionRadiusUvMax:F5} " +
                $"rt={BeamAccumulationDebugRuntime.previewWidth}x{BeamAccumulationDebugRuntime.previewHeight} scale={BeamAccumulationDebugRuntime.resolutionScale:F2} " +
                $"fov={BeamAccumulationDebugRuntime.cameraFovDeg:F1} near={BeamAccumulationDebugRuntime.cameraNear:F3} far={BeamAccumulationDebugRuntime.cameraFar:F1} " +
                $"ray={BeamAccumulationDebugRuntime.fallbackRayDistance:F2} " +
                $"beamStrength={BeamAccumulationDebugRuntime.accumulationBeamStrength:F2} comp={BeamAccumulationDebugRuntime.compositeStrength:F2} " +
                $"blur={BeamAccumulationDebugRuntime.blurStep:F2} temporalOn={BeamAccumulationDebugRuntime.useTemporal} temporalBlend={BeamAccumulationDebugRuntime.temporalBlend:F2} " +
                $"motion={BeamAccumulationDebugRuntime.motionFactor:F3}");
        }
    }
}
