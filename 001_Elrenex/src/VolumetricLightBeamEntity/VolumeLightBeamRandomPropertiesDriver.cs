/*
 * Animates a set of beam authorings, either directly or through legacy adapters, with time-based
 * rotation, Y scale, an intensity pulse, a hue cycle and periodic spot-angle and falloff changes.
 * CollectTargets gathers the chosen component type from this object's children and rolls each
 * target's random phase, speeds and hue into DriverState entries; Start calls it when
 * autoCollectOnStart is set. Update does nothing until run is set. On each frame it handles only
 * the targets whose turn it is, writes the edited data back and asks the authoring or adapter to
 * apply it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// Animates authoring(s) or legacy adapter(s) for stress testing and visual checks.
    /// Attach to an empty GameObject; enable run when ready. Default scene view can leave this off.
    /// </summary>
    public sealed class VolumeLightBeamRandomPropertiesDriver : MonoBehaviour
    {
        /// <summary>
        /// Chooses which component type CollectTargets gathers and which branch of Update writes
        /// to.
        /// </summary>
        public enum TargetMode : byte
        {
            Authoring = 0,
            LegacySDAdapter = 1
        }

        [Header("Targets")]
        public TargetMode targetMode = TargetMode.Authoring;
        public bool includeInactive;
        public bool autoCollectOnStart = true;

        [Header("Update")]
        public bool run = false;
        /// <summary>
        /// A target updates when the frame count plus its list index is a multiple of this value,
        /// which spreads targets across frames. With 3 at frame 10, indices 2, 5, 8 and so on
        /// update.
        /// </summary>
        [Min(1)] public int propertyUpdateEveryNFrames = 1;
        [Min(1)] public int geometryUpdateEveryNFrames = 12;

        [Header("Animation")]
        public Vector2 rotationSpeedRange = new(25f, 120f);
        public float maxPitchOffsetDeg = 10f;
        public Vector2 spotAngleRange = new(12f, 55f);
        public Vector2 falloffEndRange = new(4f, 14f);
        public Vector2 intensityRange = new(0.35f, 2.2f);
        public Vector2 scaleYRange = new(0.0f, 1.0f);
        [Range(0.001f, 0.2f)] public float minVisualYScale = 0.03f;
        public Vector2 shapeSpeedRange = new(0.6f, 1.8f);
        public Vector2 colorSpeedRange = new(0.05f, 0.35f);
        public Vector2 pulseSpeedRange = new(0.8f, 2.2f);

        /// <summary>
        /// One entry per collected target. The list index also sets each target's frame offset in
        /// Update.
        /// </summary>
        readonly List<DriverState> m_States = new(512);

        /// <summary>
        /// Values rolled once per target at collection: phase shifts the target's time, and the
        /// speeds and hue make its motion, shape, pulse and colour differ from the others.
        /// </summary>
        struct DriverState
        {
            public Transform tr;
            public VolumeLightBeamAuthoring authoring;
            public VolumeLightBeamLegacySDAdapter adapter;
            public float phase;
            public float rotSpeed;
            public float shapeSpeed;
            public float colorSpeed;
            public float pulseSpeed;
            public float baseHue;
        }

        void Start()
        {
            if (autoCollectOnStart)
                CollectTargets();
        }

        [ContextMenu("Collect Targets")]
        public void CollectTargets()
        {
            // Clearing first means each call replaces the whole set and rerolls every random
            // value.
            m_States.Clear();
            if (targetMode == TargetMode.Authoring)
            {
                var authorings = GetComponentsInChildren<VolumeLightBeamAuthoring>(includeInactive);
                for (int i = 0; i < authorings.Length; i++)
                {
                    var a = authorings[i];
                    if (a == null) continue;
                    m_States.Add(new DriverState
                    {
                        tr = a.transform,
                        authoring = a,
                        adapter = null,
                        phase = UnityEngine.Random.value * 100f,
                        rotSpeed = Mathf.Lerp(rotationSpeedRange.x, rotationSpeedRange.y, UnityEngine.Random.value),
                        shapeSpeed = Mathf.Lerp(shapeSpeedRange.x, shapeSpeedRange.y, UnityEngine.Random.value),
                        colorSpeed = Mathf.Lerp(colorSpeedRange.x, colorSpeedRange.y, UnityEngine.Random.value),
                        pulseSpeed = Mathf.Lerp(pulseSpeedRange.x, pulseSpeedRange.y, UnityEngine.Random.value),
                        baseHue = UnityEngine.Random.value
                    });
                }
            }
            else
            {
                var adapters = GetComponentsInChildren<VolumeLightBeamLegacySDAdapter>(includeInactive);
                for (int i = 0; i < adapters.Length; i++)
                {
                    var a = adapters[i];
                    // Adapters without a target are skipped, because Update writes through the
                    // target's data.
                    if (a == null || a.target == null) continue;
                    m_States.Add(new DriverState
                    {
                        tr = a.transform,
                        authoring = null,
                        adapter = a,
                        phase = UnityEngine.Random.value * 100f,
                        rotSpeed = Mathf.Lerp(rotationSpeedRange.x, rotationSpeedRange.y, UnityEngine.Random.value),
                        shapeSpeed = Mathf.Lerp(shapeSpeedRange.x, shapeSpeedRange.y, UnityEngine.Random.value),
                        colorSpeed = Mathf.Lerp(colorSpeedRange.x, colorSpeedRange.y, UnityEngine.Random.value),
                        pulseSpeed = Mathf.Lerp(pulseSpeedRange.x, pulseSpeedRange.y, UnityEngine.Random.value),
                        baseHue = UnityEngine.Random.value
                    });
                }
            }

            Debug.Log($"[VLBE] RandomDriver collected {m_States.Count} targets ({targetMode}).");
        }

        void Update()
        {
            if (!run || m_States.Count == 0)
                return;

            int frame = Time.frameCount;
            // Max guards against a zero set from code, which would make the modulo below throw;
            // [Min(1)] only constrains the inspector.
            int propEvery = Mathf.Max(1, propertyUpdateEveryNFrames);
            int geomEvery = Mathf.Max(1, geometryUpdateEveryNFrames);

            for (int i = 0; i < m_States.Count; i++)
            {
                if (((frame + i) % propEvery) != 0)
                    continue;

                var s = m_States[i];
                if (s.tr == null) continue;

                // Adding the phase keeps targets out of step with each other.
                float t = Time.time + s.phase;
                // Shape steps are tested only on frames that already passed the property check, so
                // frame plus index must be a multiple of both values. With 5 and 12, that is once
                // every 60 frames per target.
                bool shapeStep = ((frame + i) % geomEvery) == 0;

                float yaw = t * s.rotSpeed;
                float pitch = Mathf.Sin(t * 0.7f) * maxPitchOffsetDeg;
                // X rotation starts at -90 degrees and swings by up to maxPitchOffsetDeg. Yaw
                // grows by rotSpeed degrees per second of t.
                s.tr.localRotation = Quaternion.Euler(-90f + pitch, yaw, 0f);

                // PingPong runs from 0 to 1 and back with a period of 2 / 0.7, about 2.9 seconds.
                // The sampled scale is floored at minVisualYScale so the beam never collapses.
                float syPingPong = Mathf.PingPong(t * 0.7f, 1f);
                float sy = Mathf.Lerp(scaleYRange.x, scaleYRange.y, syPingPong);
                float syVisible = Mathf.Max(minVisualYScale, sy);
                var scl = s.tr.localScale;
                s.tr.localScale = new Vector3(scl.x, syVisible, scl.z);

                // Example: with the default range 0.35 to 2.2, pulse01 = 0.5 gives 1.275, and sy =
                // 0.1 cuts that to about 0.128.
                float pulse01 = 0.5f + 0.5f * Mathf.Sin(t * s.pulseSpeed);
                // Slider intensityRange.y is the peak at full-height sy; scale by sy so clamping sy to minVisualYScale
                // does not remove most of the pulse and flatten animation at low scaleYMax (e.g. 0.1).
                float intensity = Mathf.Lerp(intensityRange.x, intensityRange.y, pulse01) * Mathf.Clamp01(sy);
                // Hue advances colorSpeed turns per second from baseHue, and Repeat wraps it into
                // [0, 1). This uses Time.time rather than t, so the phase does not shift colour.
                Color c = Color.HSVToRGB(Mathf.Repeat(s.baseHue + Time.time * s.colorSpeed, 1f), 1f, 1f);

                // Both branches also check targetMode. If targetMode changes without collecting
                // again, entries gathered under the other mode are skipped.
                if (targetMode == TargetMode.Authoring && s.authoring != null)
                {
                    var d = s.authoring.data;
                    if (shapeStep)
                    {
                        // Spot angle and falloff end move in opposite directions. With the
                        // defaults, sp = 0 gives 12 and 14, and sp = 1 gives 55 and 4.
                        float sp = Mathf.PingPong(t * s.shapeSpeed, 1f);
                        d.spotAngleDeg = Mathf.Lerp(spotAngleRange.x, spotAngleRange.y, sp);
                        d.fallOffEnd = Mathf.Lerp(falloffEndRange.x, falloffEndRange.y, 1f - sp);
                    }
                    d.intensityOutside = intensity;
                    d.intensityInside = intensity;
                    d.flatColor = c;
                    // The edited value is assigned back to data before the apply call reads it.
                    s.authoring.data = d;

                    // The full apply runs only on shape steps; other updates use the dynamic-data
                    // apply.
                    if (shapeStep)
                        s.authoring.ForceApplyRuntimeData(true);
                    else
                        s.authoring.ForceApplyRuntimeDynamicData(false);
                }
                else if (targetMode == TargetMode.LegacySDAdapter && s.adapter != null && s.adapter.target != null)
                {
                    var auth = s.adapter.target;
                    var d = auth.data;
                    if (shapeStep)
                    {
                        float sp = Mathf.PingPong(t * s.shapeSpeed, 1f);
                        d.spotAngleDeg = Mathf.Lerp(spotAngleRange.x, spotAngleRange.y, sp);
                        d.fallOffEnd = Mathf.Lerp(falloffEndRange.x, falloffEndRange.y, 1f - sp);
                    }
                    // Repeated random shader props have no editor event boundary; cache+delta propagation must not be
                    // triggered from Update(). Keep intensity simple and force a full bake.
                    d.intensityAdvanced = false;
                    d.intensityInside = intensity;
                    d.intensityOutside = intensity;
                    d.colorMode = BeamColorMode.Flat;
                    d.flatColor = c;
                    auth.data = d;
                    // The adapter is synced on every update this target gets, whether or not it is
                    // a shape step.
                    s.adapter.SyncNowFromContextMenu();
                }
            }
        }
    }
}
