/*
 * Keeps one ECS entity in the default world that carries a playback component, a cue-source
 * component and a buffer holding exactly one cue built from the inspector fields. OnEnable and the
 * context menu force a push. Update and OnValidate push only while pushEveryFrame is on, and only
 * when the config hash has changed. OnDisable writes a playback with enabled set to 0 and leaves
 * the cue in the buffer. Every push or disable increments a version counter that is stored in the
 * playback. The entity is recreated when the default world changes or the entity no longer exists.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace StagelightEntitySystemRefactor
{
    /// <summary>
    /// Runtime-entity bootstrap.
    /// It creates one ECS config entity and pushes a cue into its StageLightCueElement buffer.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class StageLightManualTestAuthoring : MonoBehaviour
    {
        [Header("Target")]
        public bool enabledTest = true;
        /// <summary>
        /// Blank or whitespace ids become an empty fixed string and a hash of 0 in the cue.
        /// </summary>
        public string targetLayerId;
        public string targetGroupId;
        public string targetLightId;

        [Header("Timing")]
        public float durationSec = 1.0f;
        public float timeOffsetSec = 0f;
        public bool loop = true;
        public bool resetWhenDisabled = true;
        /// <summary>
        /// When false, changes are sent only by OnEnable or the context-menu PushConfig.
        /// </summary>
        public bool pushEveryFrame = true;

        [Header("Effects")]
        public StageLightMotionEffect groupMotionEffect;
        public StageLightPatternEffect lightPatternEffect;
        public StageLightColorEffect groupColorEffect;
        public StageLightColorEffect lightColorEffect;
        public StageLightIntensityEffect groupIntensityEffect;
        public StageLightIntensityEffect lightIntensityEffect;

        public Vector3 angleA = new Vector3(-25f, 0f, 0f);
        public Vector3 angleB = new Vector3(25f, 0f, 0f);
        public float motionRadius = 1f;

        [Header("Light Pattern")]
        public float patternAngleA = 0f;
        public float patternAngleB = 45f;
        public float patternAngleC = 0f;
        public float patternRadius = 0f;

        [Header("Color")]
        public Color colorA = Color.white;
        public Color colorB = Color.cyan;

        [Header("Intensity")]
        public float minIntensity = 0.1f;
        public float maxIntensity = 1.0f;

        /// <summary>
        /// A seed of 0 is replaced with this same default value in BuildCue.
        /// </summary>
        public uint randomSeed = 0x9E3779B9u;

        private Entity m_ConfigEntity;
        private EntityManager m_EntityManager;
        private World m_World;
        /// <summary>
        /// Incremented with wraparound, so after 65535 it becomes 0.
        /// </summary>
        private ushort m_Version;
        private int m_LastPushedHash;
        /// <summary>
        /// Cleared on disable and on entity creation, so the next non-forced push is sent even if
        /// the hash is unchanged.
        /// </summary>
        private bool m_HasPushedConfig;

        private void OnEnable()
        {
            // Forced push, so re-enabling restores an enabled playback even when the settings have
            // not changed since the disable.
            PushConfig();
        }

        private void Update()
        {
            if (pushEveryFrame)
            {
                PushConfig(false);
            }
        }

        /// <summary>
        /// Clamps the fields, for example minIntensity 0.5 and maxIntensity 0.2 make maxIntensity
        /// 0.5. timeOffsetSec and patternAngleC are left unclamped.
        /// </summary>
        private void OnValidate()
        {
            durationSec = Mathf.Max(0.01f, durationSec);
            motionRadius = Mathf.Max(0f, motionRadius);
            patternAngleA = Mathf.Max(0f, patternAngleA);
            patternAngleB = Mathf.Max(0f, patternAngleB);
            patternRadius = Mathf.Max(0f, patternRadius);
            minIntensity = Mathf.Max(0f, minIntensity);
            maxIntensity = Mathf.Max(minIntensity, maxIntensity);

            if (Application.isPlaying && pushEveryFrame)
            {
                PushConfig(false);
            }
        }

        private void OnDisable()
        {
            // If no entity exists yet in a live world, EnsureEntity creates one here just to
            // record the disabled state.
            if (!EnsureEntity())
            {
                return;
            }

            m_Version = unchecked((ushort)(m_Version + 1));
            // Only the playback is replaced; the source component and the cue buffer keep their
            // last values.
            m_EntityManager.SetComponentData(m_ConfigEntity, new StageLightCuePlayback
            {
                enabled = 0,
                resetWhenDisabled = resetWhenDisabled ? (byte)1 : (byte)0,
                version = m_Version
            });
            m_HasPushedConfig = false;
        }

        [ContextMenu("StagelightEntitySystemRefactor/Push Manual Test Config")]
        public void PushConfig()
        {
            PushConfig(true);
        }

        private void PushConfig(bool force)
        {
            if (!EnsureEntity())
            {
                return;
            }

            int hash = ComputeConfigHash();
            // Non-forced pushes are skipped only when a push has already happened for this entity
            // and the hash matches.
            if (!force && m_HasPushedConfig && m_LastPushedHash == hash)
            {
                return;
            }

            m_HasPushedConfig = true;
            m_LastPushedHash = hash;
            m_Version = unchecked((ushort)(m_Version + 1));

            m_EntityManager.SetComponentData(m_ConfigEntity, BuildPlayback());
            // The entity is created with this component, so the set path is normally taken; adding
            // covers an entity that lacks it.
            AddOrSet(m_EntityManager, m_ConfigEntity, new StageLightCueSource
            {
                kind = StageLightCueSourceKind.ManualTest,
                sourceId = ToFixed64(name),
                sourceHash = hash
            });

            DynamicBuffer<StageLightCueElement> buffer = m_EntityManager.GetBuffer<StageLightCueElement>(m_ConfigEntity);
            // The buffer is cleared first so that it always holds exactly one cue after a push.
            buffer.Clear();
            buffer.Add(BuildCue());
        }

        private bool EnsureEntity()
        {
            // Without a created default world nothing is pushed, and the callers return silently.
            World world = World.DefaultGameObjectInjectionWorld;
            if (world == null || !world.IsCreated)
            {
                return false;
            }

            // A different world makes the cached entity and EntityManager invalid, so both are
            // replaced before the entity is checked.
            if (m_World != world)
            {
                m_World = world;
                m_EntityManager = world.EntityManager;
                m_ConfigEntity = Entity.Null;
            }

            if (m_ConfigEntity != Entity.Null && m_EntityManager.Exists(m_ConfigEntity))
            {
                return true;
            }

            m_HasPushedConfig = false;
            m_ConfigEntity = m_EntityManager.CreateEntity(
                typeof(StageLightCuePlayback),
                typeof(StageLightCueSource));
            m_EntityManager.AddBuffer<StageLightCueElement>(m_ConfigEntity);
            m_EntityManager.SetName(m_ConfigEntity, new FixedString64Bytes("StageLightManualTestCuePlayback"));
            return true;
        }

        private StageLightCuePlayback BuildPlayback()
        {
            return new StageLightCuePlayback
            {
                enabled = enabledTest ? (byte)1 : (byte)0,
                resetWhenDisabled = resetWhenDisabled ? (byte)1 : (byte)0,
                version = m_Version
            };
        }

        /// <summary>
        /// Values are clamped again here because the fields can change without OnValidate running.
        /// startTimeSec and priority are always 0.
        /// </summary>
        private StageLightCueElement BuildCue()
        {
            return new StageLightCueElement
            {
                enabled = enabledTest ? (byte)1 : (byte)0,
                loop = loop ? (byte)1 : (byte)0,
                priority = 0,

                targetLayerId = ToFixed64(targetLayerId),
                targetGroupId = ToFixed64(targetGroupId),
                targetLightId = ToFixed64(targetLightId),
                targetLayerIdHash = ToIdHash(targetLayerId),
                targetGroupIdHash = ToIdHash(targetGroupId),
                targetLightIdHash = ToIdHash(targetLightId),

                startTimeSec = 0f,
                durationSec = Mathf.Max(0.01f, durationSec),
                timeOffsetSec = timeOffsetSec,

                groupMotionEffect = groupMotionEffect,
                lightPatternEffect = lightPatternEffect,
                groupColorEffect = groupColorEffect,
                lightColorEffect = lightColorEffect,
                groupIntensityEffect = groupIntensityEffect,
                lightIntensityEffect = lightIntensityEffect,

                angleA = new float3(angleA.x, angleA.y, angleA.z),
                angleB = new float3(angleB.x, angleB.y, angleB.z),
                patternAngleA = Mathf.Max(0f, patternAngleA),
                patternAngleB = Mathf.Max(0f, patternAngleB),
                patternAngleC = patternAngleC,
                motionRadius = Mathf.Max(0f, motionRadius),
                patternRadius = Mathf.Max(0f, patternRadius),

                colorA = ToLinearFloat4(colorA),
                colorB = ToLinearFloat4(colorB),
                minIntensity = Mathf.Max(0f, minIntensity),
                maxIntensity = Mathf.Max(minIntensity, maxIntensity),
                randomSeed = randomSeed == 0 ? 0x9E3779B9u : randomSeed
            };
        }

        /// <summary>
        /// Combines every cue-affecting field by multiplying by 31 and adding; overflow wraps
        /// inside unchecked. The result both skips unchanged pushes and is stored as sourceHash.
        /// </summary>
        private int ComputeConfigHash()
        {
            unchecked
            {
                int h = 17;
                h = h * 31 + (enabledTest ? 1 : 0);
                h = h * 31 + (resetWhenDisabled ? 1 : 0);
                h = h * 31 + (loop ? 1 : 0);
                h = h * 31 + durationSec.GetHashCode();
                h = h * 31 + timeOffsetSec.GetHashCode();
                h = h * 31 + (targetLayerId != null ? targetLayerId.GetHashCode() : 0);
                h = h * 31 + (targetGroupId != null ? targetGroupId.GetHashCode() : 0);
                h = h * 31 + (targetLightId != null ? targetLightId.GetHashCode() : 0);
                h = h * 31 + groupMotionEffect.GetHashCode();
                h = h * 31 + lightPatternEffect.GetHashCode();
                h = h * 31 + groupColorEffect.GetHashCode();
                h = h * 31 + lightColorEffect.GetHashCode();
                h = h * 31 + groupIntensityEffect.GetHashCode();
                h = h * 31 + lightIntensityEffect.GetHashCode();
                h = h * 31 + angleA.GetHashCode();
                h = h * 31 + angleB.GetHashCode();
                h = h * 31 + motionRadius.GetHashCode();
                h = h * 31 + patternAngleA.GetHashCode();
                h = h * 31 + patternAngleB.GetHashCode();
                h = h * 31 + patternAngleC.GetHashCode();
                h = h * 31 + patternRadius.GetHashCode();
                h = h * 31 + colorA.GetHashCode();
                h = h * 31 + colorB.GetHashCode();
                h = h * 31 + minIntensity.GetHashCode();
                h = h * 31 + maxIntensity.GetHashCode();
                h = h * 31 + randomSeed.GetHashCode();
                return h;
            }
        }

        /// <summary>
        /// Lets the same call write a component whether or not the entity already has it.
        /// </summary>
        private static void AddOrSet<T>(EntityManager em, Entity entity, in T data)
            where T : unmanaged, IComponentData
        {
            if (em.HasComponent<T>(entity))
            {
                em.SetComponentData(entity, data);
            }
            else
            {
                em.AddComponentData(entity, data);
            }
        }

        private static FixedString64Bytes ToFixed64(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                // Null or whitespace yields an empty fixed string.
                return default;
            }

            string clean = value.Trim();
            // Cutting the string to 60 characters keeps it within the 61-byte capacity of
            // FixedString64Bytes for ASCII text. Multi-byte UTF-8 text that still exceeds that
            // capacity is truncated when copied.
            if (clean.Length > 60)
            {
                clean = clean.Substring(0, 60);
            }

            FixedString64Bytes result = default;
            result.CopyFromTruncated(clean);
            return result;
        }

        /// <summary>
        /// Trims before hashing, so "a" and " a " give the same value. It hashes UTF-16 chars
        /// rather than UTF-8 bytes.
        /// </summary>
        private static int ToIdHash(string value)
        {
            // FNV-1a 32-bit.
            if (string.IsNullOrWhiteSpace(value))
            {
                return 0;
            }

            unchecked
            {
                uint hash = 2166136261u;
                string clean = value.Trim();
                for (int i = 0; i < clean.Length; i++)
                {
                    hash ^= clean[i];
                    hash *= 16777619u;
                }
                return (int)hash;
            }
        }

        /// <summary>
        /// Converts the inspector color to linear space with Color.linear; alpha is passed through
        /// unchanged.
        /// </summary>
        private static float4 ToLinearFloat4(Color color)
        {
            Color linear = color.linear;
            return new float4(linear.r, linear.g, linear.b, linear.a);
        }
    }
}
