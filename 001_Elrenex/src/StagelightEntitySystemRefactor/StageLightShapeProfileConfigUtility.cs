/*
 * A LightBeamConfigSettings asset is resolved, either the one passed in or one found in Resources
 * by name. From it, the config matching the requested environment id is picked, or else the first
 * config. Field properties with a recognised beam shape in that config become
 * StageLightShapeProfileElement entries. These are copied into the dynamic buffer of a single
 * config entity, which is created on first use and carries a StageLightShapeProfileConfigState.
 * The state stores a hash of the elements and the environment id, so pushing identical data
 * returns early without touching the buffer. Any change replaces the buffer and increments the
 * state's version. Building and copying pass through one static scratch list shared by all calls.
 */
using System.Collections.Generic;
using Elrenex.Features.Client.StageLight;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace StagelightEntitySystemRefactor
{
    public static class StageLightShapeProfileConfigUtility
    {
        private const string DefaultAssetPath = "Assets/_App/Features/CLIENT/STAGE_LIGHT/StageLight/Scritps/SettingsStageLight/LightBeamPropertiesConfig.asset";
        /// <summary>
        /// Cleared at the start of each push, so elements from an earlier call never leak into the
        /// next buffer.
        /// </summary>
        private static readonly List<StageLightShapeProfileElement> s_ProfileScratch = new List<StageLightShapeProfileElement>(4);

        /// <summary>
        /// Returns false only when no settings asset resolves or no usable profile is built. It
        /// returns true both when the buffer was rewritten and when it already matched;
        /// warnIfMissing only controls logging.
        /// </summary>
        public static bool TryPushProfiles(EntityManager em, LightBeamConfigSettings explicitSettings, string environmentId, bool warnIfMissing = true)
        {
            LightBeamConfigSettings settings = ResolveSettings(explicitSettings);
            if (settings == null)
            {
                if (warnIfMissing)
                {
                    Debug.LogWarning("[StagelightEntitySystemRefactor/ShapeProfile] LightBeamPropertiesConfig asset is missing.");
                }
                return false;
            }

            s_ProfileScratch.Clear();
            if (!BuildProfiles(settings, environmentId, s_ProfileScratch, out FixedString64Bytes selectedEnvironmentId) ||
                s_ProfileScratch.Count == 0)
            {
                if (warnIfMissing)
                {
                    Debug.LogWarning("[StagelightEntitySystemRefactor/ShapeProfile] LightBeamPropertiesConfig has no usable shape profiles.");
                }
                return false;
            }

            // The hash is computed before the entity is fetched, so an unchanged push costs no
            // buffer writes.
            int hash = ComputeHash(s_ProfileScratch, selectedEnvironmentId);
            Entity profileEntity = EnsureProfileEntity(em);
            StageLightShapeProfileConfigState state = em.GetComponentData<StageLightShapeProfileConfigState>(profileEntity);
            // A matching hash leaves version unchanged, so consumers keyed on version see no
            // change.
            if (state.sourceHash == hash)
            {
                return true;
            }

            // The buffer is replaced wholesale, in the same order the scratch list was built.
            DynamicBuffer<StageLightShapeProfileElement> buffer = em.GetBuffer<StageLightShapeProfileElement>(profileEntity);
            buffer.Clear();
            for (int i = 0; i < s_ProfileScratch.Count; i++)
            {
                buffer.Add(s_ProfileScratch[i]);
            }

            // Bumping version is the change signal; loadedFromAsset marks that the contents came
            // from the config asset.
            state.version++;
            state.sourceHash = hash;
            state.loadedFromAsset = 1;
            state.environmentId = selectedEnvironmentId;
            em.SetComponentData(profileEntity, state);
            return true;
        }

        /// <summary>
        /// Lookup order: the explicit argument, then Resources.Load at the fixed name, then a scan
        /// of all LightBeamConfigSettings in Resources for an object with that name, and finally
        /// null.
        /// </summary>
        private static LightBeamConfigSettings ResolveSettings(LightBeamConfigSettings explicitSettings)
        {
            if (explicitSettings != null)
            {
                return explicitSettings;
            }

            LightBeamConfigSettings settings = Resources.Load<LightBeamConfigSettings>("LightBeamPropertiesConfig");
            if (settings != null)
            {
                return settings;
            }

            LightBeamConfigSettings[] loaded = Resources.LoadAll<LightBeamConfigSettings>(string.Empty);
            for (int i = 0; i < loaded.Length; i++)
            {
                if (loaded[i] != null && loaded[i].name == "LightBeamPropertiesConfig")
                {
                    return loaded[i];
                }
            }

            return null;
        }

        /// <summary>
        /// A requested id is trimmed and compared case-insensitively: for example, " Club " matches
        /// "club". A blank id or a failed match falls back to Configs[0], and a null fallback or
        /// null fieldProperties yields false.
        /// </summary>
        private static bool BuildProfiles(
            LightBeamConfigSettings settings,
            string environmentId,
            List<StageLightShapeProfileElement> result,
            out FixedString64Bytes selectedEnvironmentId)
        {
            selectedEnvironmentId = default;
            if (settings.Configs == null || settings.Configs.Count == 0)
            {
                return false;
            }

            LightBeamConfig selectedConfig = null;
            if (!string.IsNullOrWhiteSpace(environmentId))
            {
                string normalizedEnvironmentId = environmentId.Trim();
                for (int i = 0; i < settings.Configs.Count; i++)
                {
                    LightBeamConfig candidate = settings.Configs[i];
                    if (candidate != null && string.Equals(candidate.environmentId, normalizedEnvironmentId, System.StringComparison.OrdinalIgnoreCase))
                    {
                        selectedConfig = candidate;
                        break;
                    }
                }
            }

            if (selectedConfig == null)
            {
                selectedConfig = settings.Configs[0];
            }

            if (selectedConfig == null || selectedConfig.fieldProperties == null)
            {
                return false;
            }

            // The reported id comes from the chosen config, so a fallback to Configs[0] reports
            // that config's id rather than the requested one.
            selectedEnvironmentId = ToFixed64(selectedConfig.environmentId);
            for (int i = 0; i < selectedConfig.fieldProperties.Count; i++)
            {
                FieldPropertiesLightBeamConfig fieldProfile = selectedConfig.fieldProperties[i];
                if (fieldProfile == null)
                {
                    continue;
                }

                // Null entries and shapes that map to Unknown are dropped; fallOffStart is always
                // written as 0 and enabled as 1.
                StageLightBeamShape shape = ToStageLightBeamShape(fieldProfile.shapeBeamType);
                if (shape == StageLightBeamShape.Unknown)
                {
                    continue;
                }

                result.Add(new StageLightShapeProfileElement
                {
                    shape = shape,
                    enabled = 1,
                    fallOffStart = 0f,
                    fallOffEnd = fieldProfile.fallOffEnd,
                    spotAngleDeg = fieldProfile.spotAngle,
                    coneRadiusStart = fieldProfile.coneRadiusStart,
                    fresnelPow = fieldProfile.fresnelPow,
                    localScale = SanitizeProfileScale(new float3(
                        fieldProfile.localScale.x,
                        fieldProfile.localScale.y,
                        fieldProfile.localScale.z))
                });
            }

            return result.Count > 0;
        }

        /// <summary>
        /// Reuses the first entity that has both the state and the buffer. Otherwise it creates one
        /// with default state and an empty buffer; the query is disposed once its entities are
        /// copied.
        /// </summary>
        private static Entity EnsureProfileEntity(EntityManager em)
        {
            EntityQuery query = em.CreateEntityQuery(typeof(StageLightShapeProfileConfigState), typeof(StageLightShapeProfileElement));
            using (var entities = query.ToEntityArray(Allocator.Temp))
            {
                query.Dispose();
                if (entities.Length > 0)
                {
                    return entities[0];
                }
            }

            Entity entity = em.CreateEntity(typeof(StageLightShapeProfileConfigState));
            em.AddBuffer<StageLightShapeProfileElement>(entity);
            em.SetName(entity, new FixedString64Bytes("StageLightShapeProfileConfig"));
            return entity;
        }

        /// <summary>
        /// Only the three listed source types map to a known shape; any other value becomes
        /// Unknown, which BuildProfiles drops.
        /// </summary>
        private static StageLightBeamShape ToStageLightBeamShape(ShapeBeamType shape)
        {
            switch (shape)
            {
                case ShapeBeamType.Normal:
                    return StageLightBeamShape.Normal;
                case ShapeBeamType.LazeRay:
                    return StageLightBeamShape.LaserRay;
                case ShapeBeamType.LazeScanner:
                    return StageLightBeamShape.LaserScanner;
                default:
                    return StageLightBeamShape.Unknown;
            }
        }

        /// <summary>
        /// A scale whose length is at most 1e-4 (squared 1e-8) becomes (1,1,1). Otherwise each axis
        /// is floored at 0.0001, so (0, 2, -1) becomes (0.0001, 2, 0.0001).
        /// </summary>
        private static float3 SanitizeProfileScale(float3 scale)
        {
            if (math.lengthsq(scale) <= 1e-8f)
            {
                return new float3(1f, 1f, 1f);
            }

            return new float3(
                math.max(0.0001f, scale.x),
                math.max(0.0001f, scale.y),
                math.max(0.0001f, scale.z));
        }

        /// <summary>
        /// Blank input gives the default empty string; other input is trimmed and cut to its first
        /// 60 characters before conversion.
        /// </summary>
        private static FixedString64Bytes ToFixed64(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return default;
            }

            string trimmed = value.Trim();
            if (trimmed.Length > 60)
            {
                trimmed = trimmed.Substring(0, 60);
            }

            return new FixedString64Bytes(trimmed);
        }

        /// <summary>
        /// Starts from the environment id, then folds each element's fields in list order.
        /// Reordering the same elements feeds a different sequence into the fold.
        /// </summary>
        private static int ComputeHash(List<StageLightShapeProfileElement> profiles, FixedString64Bytes environmentId)
        {
            unchecked
            {
                int hash = 17;
                hash = Hash(hash, environmentId.GetHashCode());
                for (int i = 0; i < profiles.Count; i++)
                {
                    StageLightShapeProfileElement profile = profiles[i];
                    hash = Hash(hash, (int)profile.shape);
                    hash = Hash(hash, profile.enabled);
                    hash = Hash(hash, profile.fallOffStart.GetHashCode());
                    hash = Hash(hash, profile.fallOffEnd.GetHashCode());
                    hash = Hash(hash, profile.spotAngleDeg.GetHashCode());
                    hash = Hash(hash, profile.coneRadiusStart.GetHashCode());
                    hash = Hash(hash, profile.fresnelPow.GetHashCode());
                    hash = Hash(hash, profile.localScale.x.GetHashCode());
                    hash = Hash(hash, profile.localScale.y.GetHashCode());
                    hash = Hash(hash, profile.localScale.z.GetHashCode());
                }

                return hash;
            }
        }

        /// <summary>
        /// Same multiply-by-31 fold as the performance profile hash, with unchecked overflow
        /// wrapping.
        /// </summary>
        private static int Hash(int current, int value)
        {
            unchecked
            {
                return (current * 31) + value;
            }
        }
    }
}
