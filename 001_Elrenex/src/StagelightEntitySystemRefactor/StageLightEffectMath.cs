/*
 * Stage-light cue math, stateless and static, covering timing, targeting, motion and pattern
 * rotations, colour and intensity, GPU parameter packing, beam shape profiles, derived cone
 * geometry and tolerance comparisons. Callers first summarise the active cue list with a stable
 * hash and trait flags. For each beam they then decide whether a cue applies through the Matches
 * family, CueAffectsBeam and IsNarrowEffectSuppressed. After that a cue is either evaluated on the
 * CPU from a normalized time (TryGetNormalizedTime, Apply*, Evaluate*) or packed into
 * BeamStageLightGpuEffectData. The packers send an effective start time and a signed duration, so
 * the timing rules of TryGetNormalizedTime can be rebuilt from them.
 */
using System.Runtime.CompilerServices;
using Unity.Collections;
using Unity.Mathematics;

namespace StagelightEntitySystemRefactor
{
    internal static class StageLightEffectMath
    {
        /// <summary>
        /// Folds the cue count and then each cue's ComputeCueStableHash in list order. Reordering
        /// the same cues therefore changes the result.
        /// </summary>
        public static int ComputeActiveCueStableHash(NativeArray<StageLightActiveCueElement> activeCues)
        {
            // An uncreated or empty list is the only input that yields 0. A non-empty list whose
            // fold lands on 0 is remapped to 1 further down, so 0 always means "no cues".
            if (!activeCues.IsCreated || activeCues.Length == 0)
            {
                return 0;
            }

            int hash = 17;
            hash = HashCueField(hash, activeCues.Length);
            for (int i = 0; i < activeCues.Length; i++)
            {
                StageLightCueElement cue = activeCues[i].cue;
                hash = HashCueField(hash, ComputeCueStableHash(in cue));
            }

            return hash == 0 ? 1 : hash;
        }

        /// <summary>
        /// Looks only at groupMotionEffect. A cue that uses CircleRotate solely as its
        /// lightMotionEffect does not count here.
        /// </summary>
        public static bool HasCircleRotateMotion(NativeArray<StageLightActiveCueElement> activeCues)
        {
            if (!activeCues.IsCreated)
            {
                return false;
            }

            for (int i = 0; i < activeCues.Length; i++)
            {
                if (activeCues[i].cue.groupMotionEffect == StageLightMotionEffect.CircleRotate)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts a cue only when it has a nonzero targetLightIdHash. A cue that names its light by
        /// string alone does not set this, whereas ComputeActiveCueTraits uses
        /// HasSpecificLightTarget and does count it.
        /// </summary>
        public static bool HasDirectLightHashCue(NativeArray<StageLightActiveCueElement> activeCues)
        {
            if (!activeCues.IsCreated)
            {
                return false;
            }

            for (int i = 0; i < activeCues.Length; i++)
            {
                if (activeCues[i].cue.targetLightIdHash != 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Summarises the whole list into byte flags that are 0 or 1. An uncreated list returns
        /// every flag as 0. Each flag is set once any single cue qualifies and is never cleared
        /// again.
        /// </summary>
        public static ActiveCueTraits ComputeActiveCueTraits(NativeArray<StageLightActiveCueElement> activeCues)
        {
            ActiveCueTraits traits = new ActiveCueTraits();
            if (!activeCues.IsCreated)
            {
                return traits;
            }

            for (int i = 0; i < activeCues.Length; i++)
            {
                StageLightCueElement cue = activeCues[i].cue;
                bool hasLightHash = HasSpecificLightTarget(in cue);
                // A cue is broad only when it has no light, group or layer target, so it can reach
                // every beam. A light-targeted cue is never broad, even if it also names a group
                // or layer.
                bool hasBroadTarget = !hasLightHash && !HasSpecificGroupTarget(in cue) && !HasSpecificLayerTarget(in cue);
                bool hasTransformTimeEffect = HasTransformTimeEffect(in cue);
                bool hasColorIntensityTimeEffect = HasColorIntensityTimeEffect(in cue);

                if (cue.groupMotionEffect == StageLightMotionEffect.CircleRotate)
                {
                    traits.hasCircleRotateMotion = 1;
                }

                if (hasLightHash)
                {
                    traits.hasDirectLightHashCue = 1;
                }

                if (hasBroadTarget)
                {
                    traits.hasFullBeamResolveCue = 1;
                }

                if (hasTransformTimeEffect)
                {
                    traits.hasCpuTransformTimeEffect = 1;
                    if (hasBroadTarget)
                    {
                        traits.hasFullBeamTransformTimeEffect = 1;
                    }
                }

                if (hasColorIntensityTimeEffect)
                {
                    traits.hasCpuColorIntensityTimeEffect = 1;
                    if (hasBroadTarget)
                    {
                        traits.hasFullBeamColorIntensityTimeEffect = 1;
                    }
                }
            }

            return traits;
        }

        /// <summary>
        /// Returns true only while the cue is running; the out value is still written on both false
        /// paths. Example: start 2, offset 0.5, duration 2, elapsed 3 gives adjusted 1.5 and
        /// normalized 0.75. At elapsed 6 a looping cue gives frac(4.5 / 2) = 0.25, while a one-shot
        /// cue gives 1 and false.
        /// </summary>
        public static bool TryGetNormalizedTime(in StageLightCueElement cue, float elapsedSec, out float normalizedTime)
        {
            // The offset moves the cue earlier. This matches GetEffectiveStartTimeSec, which
            // returns start minus offset, so the CPU and GPU paths agree on when a cue begins.
            float adjusted = elapsedSec + cue.timeOffsetSec - cue.startTimeSec;
            if (adjusted < 0f)
            {
                normalizedTime = 0f;
                return false;
            }

            // Durations below 0.01, including zero and negative values, are raised to 0.01, which
            // prevents a division by zero below.
            float duration = math.max(0.01f, cue.durationSec);
            if (cue.loop == 0 && adjusted > duration)
            {
                normalizedTime = 1f;
                return false;
            }

            normalizedTime = cue.loop != 0 ? math.frac(adjusted / duration) : math.saturate(adjusted / duration);
            return true;
        }

        /// <summary>
        /// Ignores the running flag. Before the start the result is 0, and after the end of a
        /// non-looping cue it is 1, so the caller gets the cue's first or last pose.
        /// </summary>
        public static float ResolveNormalizedTime(in StageLightActiveCueElement activeCue, double elapsedSec)
        {
            TryGetNormalizedTime(in activeCue.cue, (float)elapsedSec, out float normalizedTime);
            return normalizedTime;
        }

        /// <summary>
        /// True for any motion or pattern effect other than None. All such effects change the
        /// rotation over time through the normalized time.
        /// </summary>
        public static bool HasTransformTimeEffect(in StageLightCueElement cue)
        {
            return cue.groupMotionEffect != StageLightMotionEffect.None ||
                   cue.lightMotionEffect != StageLightMotionEffect.None ||
                   cue.lightPatternEffect != StageLightPatternEffect.None;
        }

        /// <summary>
        /// StaticColor, the random colour effects and SpectrumBased do not count, because
        /// EvaluateColor and EvaluateIntensity return values for them that do not depend on
        /// normalized time.
        /// </summary>
        public static bool HasColorIntensityTimeEffect(in StageLightCueElement cue)
        {
            return IsTimeVaryingColorEffect(cue.groupColorEffect) ||
                   IsTimeVaryingColorEffect(cue.lightColorEffect) ||
                   IsTimeVaryingIntensityEffect(cue.groupIntensityEffect) ||
                   IsTimeVaryingIntensityEffect(cue.lightIntensityEffect);
        }

        private static bool IsTimeVaryingColorEffect(StageLightColorEffect effect)
        {
            return effect == StageLightColorEffect.PingPongColor || effect == StageLightColorEffect.Lerp;
        }

        private static bool IsTimeVaryingIntensityEffect(StageLightIntensityEffect effect)
        {
            return effect == StageLightIntensityEffect.PingPongIntensity
                || effect == StageLightIntensityEffect.Alternating
                || effect == StageLightIntensityEffect.WaveIntensity
                || effect == StageLightIntensityEffect.Lerp;
        }

        /// <summary>
        /// All three matchers share the wildcard rules of Matches. A cue with no target at that
        /// level matches every binding.
        /// </summary>
        public static bool MatchesLayer(in StageLightCueElement cue, in StageLightBeamBinding binding)
        {
            return Matches(cue.targetLayerIdHash, cue.targetLayerId, binding.layerIdHash, binding.layerId);
        }

        public static bool MatchesGroup(in StageLightCueElement cue, in StageLightBeamBinding binding)
        {
            return Matches(cue.targetGroupIdHash, cue.targetGroupId, binding.groupIdHash, binding.groupId);
        }

        public static bool MatchesLight(in StageLightCueElement cue, in StageLightBeamBinding binding)
        {
            return Matches(cue.targetLightIdHash, cue.targetLightId, binding.lightIdHash, binding.lightId);
        }

        /// <summary>
        /// A target counts as present when either the hash or the string form is set. The Group and
        /// Layer variants below follow the same rule.
        /// </summary>
        public static bool HasSpecificLightTarget(in StageLightCueElement cue)
        {
            return cue.targetLightIdHash != 0 || cue.targetLightId.Length > 0;
        }

        public static bool HasSpecificGroupTarget(in StageLightCueElement cue)
        {
            return cue.targetGroupIdHash != 0 || cue.targetGroupId.Length > 0;
        }

        public static bool HasSpecificLayerTarget(in StageLightCueElement cue)
        {
            return cue.targetLayerIdHash != 0 || cue.targetLayerId.Length > 0;
        }

        // GPU direct-light cue를 그룹 공용 allocationPerLight 없이 처리하기 위한 적용 범위 해시.
        public static int ResolveDirectLightScopeHash(in StageLightCueElement cue)
        {
            // A layer or group hash is folded in only when that level is targeted. A target given
            // only as a string contributes its hash field, which may be 0.
            int layerHash = HasSpecificLayerTarget(in cue) ? cue.targetLayerIdHash : 0;
            int groupHash = HasSpecificGroupTarget(in cue) ? cue.targetGroupIdHash : 0;
            return BuildDirectLightScopeHash(cue.targetLightIdHash, layerHash, groupHash);
        }

        /// <summary>
        /// Returns 0 whenever lightIdHash is 0, so 0 means "not a direct-light scope". Each step is
        /// (hash × 397) XOR part with unchecked wraparound.
        /// </summary>
        public static int BuildDirectLightScopeHash(int lightIdHash, int layerIdHash, int groupIdHash)
        {
            if (lightIdHash == 0)
            {
                return 0;
            }

            int hash = 17;
            hash = unchecked(hash * 397 ^ lightIdHash);
            hash = unchecked(hash * 397 ^ layerIdHash);
            hash = unchecked(hash * 397 ^ groupIdHash);
            // A nonzero light hash never produces a 0 scope. If the fold happens to land on 0, the
            // light hash itself is used instead.
            return hash == 0 ? lightIdHash : hash;
        }

        // 특정 광원 Cue가 그룹/레이어 공용 Cue의 allocation 효과를 덮는지 판단한다.
        public static bool HasGroupOwnedEffect(in StageLightCueElement cue)
        {
            // Only the group-side motion, colour and intensity effects are examined. Light-side
            // effects, pattern and shape are ignored.
            return cue.groupMotionEffect != StageLightMotionEffect.None ||
                   cue.groupColorEffect != default(StageLightColorEffect) ||
                   cue.groupIntensityEffect != default(StageLightIntensityEffect);
        }

        // 같은 그룹/레이어 범위의 공용 Cue가 있으면 Light/Group 타깃이 공용 Cue를 덮어쓴다.
        public static bool IsNarrowEffectSuppressed(NativeArray<StageLightActiveCueElement> activeCues, int cueIndex, in StageLightBeamBinding binding)
        {
            // cueIndex must be a valid index into activeCues. The method reads it without a bounds
            // or IsCreated check. Cues with neither a light nor a group target are never
            // suppressed.
            StageLightCueElement cue = activeCues[cueIndex].cue;
            bool hasLightTarget = HasSpecificLightTarget(in cue);
            bool hasGroupTarget = !hasLightTarget && HasSpecificGroupTarget(in cue);
            if (!hasLightTarget && !hasGroupTarget)
            {
                return false;
            }

            // The loop scans the other cues for a shared cue that covers this binding. A single
            // hit suppresses the narrow cue, so the order of the other cues does not matter.
            for (int i = 0; i < activeCues.Length; i++)
            {
                if (i == cueIndex)
                {
                    continue;
                }

                StageLightCueElement otherCue = activeCues[i].cue;
                // Only cues without a light target that carry a group-owned effect and match the
                // binding's layer can suppress. A cue with no layer target matches every layer
                // through the wildcard rule.
                if (HasSpecificLightTarget(in otherCue) || !HasGroupOwnedEffect(in otherCue) || !MatchesLayer(in otherCue, in binding))
                {
                    continue;
                }

                bool otherHasGroupTarget = HasSpecificGroupTarget(in otherCue);
                // A cue that targets a layer but not a group suppresses both light-targeted and
                // group-targeted cues. A fully broad cue with no layer target falls through both
                // tests and suppresses nothing.
                if (!otherHasGroupTarget && HasSpecificLayerTarget(in otherCue))
                {
                    return true;
                }

                // A cue that targets a group suppresses only light-targeted cues, and only when
                // its group matches the binding. Group-targeted cues are suppressed solely by
                // layer-only cues.
                if (hasLightTarget && otherHasGroupTarget && MatchesGroup(in otherCue, in binding))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The hash and the string are checked separately. Hash only: the hashes must be equal.
        /// String only: the strings must be equal. Both: both must agree.
        /// </summary>
        public static bool Matches(int targetHash, FixedString64Bytes target, int valueHash, FixedString64Bytes value)
        {
            if (targetHash == 0 && target.Length == 0)
            {
                return true;
            }

            // A nonzero target hash must equal the binding's hash. A binding whose hash is 0
            // therefore fails against any hashed target.
            if (targetHash != 0 && targetHash != valueHash)
            {
                return false;
            }

            // When the target string is empty, the hash decided the result. Otherwise the strings
            // must be equal as well.
            return target.Length == 0 || target.Equals(value);
        }

        /// <summary>
        /// Returns 0 for empty text, so an empty id hashes to the same value that means "no target"
        /// elsewhere.
        /// </summary>
        public static int Fnv1a(in FixedString64Bytes text)
        {
            if (text.Length == 0)
            {
                return 0;
            }

            // Each byte of the UTF-8 text is XORed in and then multiplied by the prime, with uint
            // wraparound. The final bits are reinterpreted as int without a range check.
            uint hash = 2166136261;
            for (int i = 0; i < text.Length; i++)
            {
                hash ^= text[i];
                hash *= 16777619;
            }

            return unchecked((int)hash);
        }

        /// <summary>
        /// Same rules as Matches, except that the value hash is computed here from catalogId with
        /// Fnv1a. A hashed target therefore matches only if it was produced by this same Fnv1a.
        /// </summary>
        public static bool CueMatchesCatalogId(int targetHash, in FixedString64Bytes target, in FixedString64Bytes catalogId)
        {
            // 큐 대상이 "광원 이름" 자체가 아니라 AssetGroup의 groupId/layerId로 들어오는 경우가 많다.
            // 이때 ECS 등록 BeamBinding의 lightId만으로는 Atlas 검색이 실패하므로, 호출부에서 catalog id도 함께 전달한다.
            if (targetHash == 0 && target.Length == 0)
            {
                return true;
            }

            // The catalog id is hashed on every call, so the cost of this step grows with the
            // length of the id.
            if (targetHash != 0 && targetHash != Fnv1a(catalogId))
            {
                return false;
            }

            return target.Length == 0 || target.Equals(catalogId);
        }

        /// <summary>
        /// Only light-level matching is decided here, through lightMatched. Layer and group
        /// matching are not checked inside this method. Example: a light-targeted cue carrying only
        /// a group colour effect, on a beam whose light does not match, returns false.
        /// </summary>
        public static bool CueAffectsBeam(in StageLightCueElement cue, in StageLightBeamBinding binding, bool lightMatched)
        {
            bool hasSpecificLightTarget = HasSpecificLightTarget(in cue);
            // Without a light target, group-owned effects apply no matter what lightMatched says.
            // With a light target, they apply only to the matched light.
            bool groupMatched = !hasSpecificLightTarget || lightMatched;
            bool groupOwnedEffect = groupMatched && (
                cue.groupMotionEffect != StageLightMotionEffect.None ||
                cue.groupColorEffect != default(StageLightColorEffect) ||
                cue.groupIntensityEffect != default(StageLightIntensityEffect));

            // Beam-owned effects always need lightMatched. A pattern effect counts only on
            // MultiBeam lights. A non-default target shape counts on its own, even when no effect
            // is set.
            bool beamOwnedEffect = lightMatched && (
                cue.lightMotionEffect != StageLightMotionEffect.None ||
                cue.lightColorEffect != default(StageLightColorEffect) ||
                cue.lightIntensityEffect != default(StageLightIntensityEffect) ||
                cue.targetShape != default(StageLightBeamShape) ||
                (binding.typeLight == StageLightLightType.MultiBeam && cue.lightPatternEffect != StageLightPatternEffect.None));

            return groupOwnedEffect || beamOwnedEffect;
        }

        /// <summary>
        /// Group motion takes its phase from the light's position within its group. The effect can
        /// therefore ripple across the lights of a group.
        /// </summary>
        public static void ApplyGroupMotion(
            in StageLightCueElement cue,
            in StageLightBeamBinding binding,
            float normalizedTime,
            ref float3 position,
            ref quaternion rotation)
        {
            SelectMotionAngles(cue.groupAngleA, cue.groupAngleB, cue.angleA, cue.angleB, out float3 angleA, out float3 angleB);
            ApplyMotion(
                in cue,
                cue.groupMotionEffect,
                angleA,
                angleB,
                GetGroupPhaseIndex(in binding),
                GetGroupPhaseCount(in binding),
                normalizedTime,
                ref position,
                ref rotation);
        }

        /// <summary>
        /// Light motion takes its phase from the beam's index within its light. The effect can
        /// therefore ripple across the beams of one fixture.
        /// </summary>
        public static void ApplyLightMotion(
            in StageLightCueElement cue,
            in StageLightBeamBinding binding,
            float normalizedTime,
            ref float3 position,
            ref quaternion rotation)
        {
            SelectMotionAngles(cue.lightAngleA, cue.lightAngleB, cue.angleA, cue.angleB, out float3 angleA, out float3 angleB);
            ApplyMotion(
                in cue,
                cue.lightMotionEffect,
                angleA,
                angleB,
                GetLightPhaseIndex(in binding),
                GetLightPhaseCount(in binding),
                normalizedTime,
                ref position,
                ref rotation);
        }

        /// <summary>
        /// Effects not listed in the switch, such as None, leave rotation unchanged. The position
        /// parameter is passed by reference but none of the cases writes to it.
        /// </summary>
        private static void ApplyMotion(
            in StageLightCueElement cue,
            StageLightMotionEffect effect,
            float3 angleA,
            float3 angleB,
            int phaseIndex,
            int phaseCount,
            float normalizedTime,
            ref float3 position,
            ref quaternion rotation)
        {
            switch (effect)
            {
                case StageLightMotionEffect.Wave:
                {
                    // The wave is shifted by the phase. Example: with 5 lights, index 2 has phase
                    // 0.5, so its wave reaches 1 at t = 0.75 while index 0 peaks at t = 0.25.
                    float wave = Wave01(normalizedTime, Phase01(phaseIndex, phaseCount));
                    ApplyMotionRotation(in cue, EulerDeg(math.lerp(angleA, angleB, wave)), ref rotation);
                    break;
                }
                case StageLightMotionEffect.Rotate:
                    // Rotate and CircleRotate take the same linear A-to-B path here. The radial
                    // handling of CircleRotate lives in TryApplyCircleRotateByLightCenter.
                    ApplyMotionRotation(in cue, EulerDeg(math.lerp(angleA, angleB, normalizedTime)), ref rotation);
                    break;
                case StageLightMotionEffect.CircleRotate:
                    ApplyMotionRotation(in cue, EulerDeg(math.lerp(angleA, angleB, normalizedTime)), ref rotation);
                    break;
                case StageLightMotionEffect.PingPong:
                {
                    // Doubling the time makes the triangle wave go A to B and back once per cycle.
                    // For example t = 0 gives 0, t = 0.5 gives 1, and t = 1 returns to 0.
                    float pingPong = PingPong01(normalizedTime * 2f);
                    ApplyMotionRotation(in cue, EulerDeg(math.lerp(angleA, angleB, pingPong)), ref rotation);
                    break;
                }
            }
        }

        // Group/Light 타입 Cue의 각도 축 변수를 분리하되 기존 Cue Asset의 공용 Angle은 호환용으로 유지한다.
        private static void SelectMotionAngles(float3 ownerAngleA, float3 ownerAngleB, float3 legacyAngleA, float3 legacyAngleB, out float3 angleA, out float3 angleB)
        {
            // The owner pair wins when either of its vectors is nonzero. An owner pair that is all
            // zeros cannot be told apart from unset values and falls back to the shared angles.
            bool useOwnerAngles = !math.all(ownerAngleA == float3.zero) || !math.all(ownerAngleB == float3.zero);
            angleA = useOwnerAngles ? ownerAngleA : legacyAngleA;
            angleB = useOwnerAngles ? ownerAngleB : legacyAngleB;
        }

        /// <summary>
        /// In absolute mode the motion replaces the rotation outright. Otherwise the motion is
        /// multiplied on the left of the current rotation, so it is applied on top of the base
        /// orientation.
        /// </summary>
        private static void ApplyMotionRotation(in StageLightCueElement cue, quaternion motionRotation, ref quaternion rotation)
        {
            rotation = cue.motionUsesAbsoluteWorldRotation != 0
                ? motionRotation
                : math.mul(motionRotation, rotation);
        }

        // 광원 그룹의 실제 CenterPosition과 광원 instance position으로 radial root frame을 만든 뒤
        // Group/Light AngleA/B를 galaxy/counterClockwise 설정에 맞춰 반대편에도 적용할 수 있도록 보정한다.
        public static bool TryApplyCircleRotateByLightCenter(
            in StageLightCueElement cue,
            in StageLightBeamBinding binding,
            NativeArray<StageLightGroupElement> groups,
            NativeArray<StageLightLightElement> lights,
            float normalizedTime,
            ref quaternion rotation)
        {
            // On failure the rotation is not touched, and the caller can fall back to another
            // motion path.
            if (!TryResolveCircleRotateBasis(in cue, in binding, groups, lights, out quaternion radialRotation, out float3 angleA, out float3 angleB))
            {
                return false;
            }

            // Unlike ApplyMotion, this path never loops or ping-pongs: the time is clamped to
            // 0..1. The result also replaces the incoming rotation instead of being composed with
            // it.
            float3 angle = math.lerp(angleA, angleB, math.saturate(normalizedTime));
            rotation = math.mul(radialRotation, EulerDeg(angle));
            rotation = NormalizeQuaternion(rotation);
            return true;
        }

        /// <summary>
        /// On success this overwrites baseRotation with the radial frame and fills the three motion
        /// parameter vectors. On failure both are left as they were.
        /// </summary>
        public static bool TryWriteCircleRotateGpuParams(
            in StageLightCueElement cue,
            in StageLightBeamBinding binding,
            NativeArray<StageLightGroupElement> groups,
            NativeArray<StageLightLightElement> lights,
            ref quaternion baseRotation,
            ref VolumetricLightBeamEntity.BeamStageLightGpuEffectData gpuEffect)
        {
            if (!TryResolveCircleRotateBasis(in cue, in binding, groups, lights, out quaternion radialRotation, out float3 angleA, out float3 angleB))
            {
                return false;
            }

            baseRotation = radialRotation;
            // These are fixed values rather than the effect, index, count and radius layout
            // written by WriteMotionGpuParams. Vectors 1 and 2 do use that layout, carrying the
            // side-mirrored group angles.
            gpuEffect.motionEffectParams0 = new float4(3f, 1f, 1f, -1f);
            gpuEffect.motionEffectParams1 = new float4(angleA, GetEffectiveStartTimeSec(in cue));
            gpuEffect.motionEffectParams2 = new float4(angleB, GetSignedDurationSec(in cue));
            return true;
        }

        /// <summary>
        /// The angles are selected before the early exits. The out angles are therefore valid even
        /// when false is returned, while radialRotation stays identity.
        /// </summary>
        private static bool TryResolveCircleRotateBasis(
            in StageLightCueElement cue,
            in StageLightBeamBinding binding,
            NativeArray<StageLightGroupElement> groups,
            NativeArray<StageLightLightElement> lights,
            out quaternion radialRotation,
            out float3 angleA,
            out float3 angleB)
        {
            radialRotation = quaternion.identity;
            // This path always uses the group angles, falling back to the shared ones, and never
            // the light angles.
            SelectMotionAngles(cue.groupAngleA, cue.groupAngleB, cue.angleA, cue.angleB, out angleA, out angleB);
            if (!groups.IsCreated || !lights.IsCreated)
            {
                return false;
            }

            // Both catalog indices must fall inside their arrays. Negative or out-of-range indices
            // fail instead of reading past the end.
            if (binding.groupCatalogIndex < 0 || binding.groupCatalogIndex >= groups.Length)
            {
                return false;
            }

            if (binding.lightCatalogIndex < 0 || binding.lightCatalogIndex >= lights.Length)
            {
                return false;
            }

            StageLightGroupElement group = groups[binding.groupCatalogIndex];
            StageLightLightElement light = lights[binding.lightCatalogIndex];
            float3 centerToLight = light.basePosition - group.centerPosition;
            float lengthSq = math.lengthsq(centerToLight);
            int lightCount = math.max(1, group.lightCount);
            // lightCount is at least 1, and the x-order index is clamped into range, so a stale
            // index cannot fall outside 0..count-1.
            int xOrderIndex = math.clamp(light.worldXOrderIndex, 0, lightCount - 1);
            int centerBoundary = lightCount / 2;
            // With an odd count the middle light stays unmirrored. For 5 lights the boundary is 2,
            // so indices 3 and 4 flip. With an even count, 4 lights give boundary 2 and indices 2
            // and 3 flip, splitting the row in half.
            bool swapBySide = (lightCount & 1) != 0 ? xOrderIndex > centerBoundary : xOrderIndex >= centerBoundary;
            if (swapBySide)
            {
                angleA.y = -angleA.y;
                angleA.z = -angleA.z;
                angleB.y = -angleB.y;
                angleB.z = -angleB.z;
            }

            // A light sitting on the group centre has no radial direction, so its own normalized
            // base rotation is used as the frame.
            if (lengthSq <= 1e-8f)
            {
                radialRotation = NormalizeQuaternion(light.baseRotation);
                return true;
            }

            // forward points from the group centre out to the light. Up defaults to -Z and
            // switches to +Y when forward is nearly parallel to it, which keeps LookRotationSafe
            // from degenerating.
            float3 forward = centerToLight * math.rsqrt(lengthSq);
            float3 upReference = new float3(0f, 0f, -1f);
            if (math.abs(math.dot(forward, upReference)) > 0.999f)
            {
                upReference = new float3(0f, 1f, 0f);
            }

            radialRotation = NormalizeQuaternion(quaternion.LookRotationSafe(forward, upReference));
            return true;
        }

        /// <summary>
        /// The pattern rotation is multiplied on the right, so it is applied in the beam's local
        /// frame after any motion. Pattern effects other than Cone and Fan leave rotation
        /// unchanged.
        /// </summary>
        public static void ApplyLightPattern(
            in StageLightCueElement cue,
            in StageLightBeamBinding binding,
            float normalizedTime,
            ref quaternion rotation)
        {
            int phaseCount = GetLightPhaseCount(in binding);
            int phaseIndex = GetLightPhaseIndex(in binding);
            // Both the spread angle and the Z tilt are interpolated with a clamped time. The tilt
            // runs from 0 up to patternAngleC over the cue.
            float patternAngle = math.lerp(cue.patternAngleA, cue.patternAngleB, math.saturate(normalizedTime));
            quaternion tiltRotation = quaternion.RotateZ(math.radians(math.lerp(0f, cue.patternAngleC, math.saturate(normalizedTime))));

            switch (cue.lightPatternEffect)
            {
                case StageLightPatternEffect.Cone:
                {
                    // The beams are spaced evenly around a circle. Each one tilts about the axis
                    // perpendicular to its azimuth by half the pattern angle, with negative angles
                    // clamped to 0. Example: 4 beams at angle 30 give index 1 an azimuth of π/2,
                    // axis (-1, 0, 0), and a 15° outward tilt.
                    float azimuth = (float)phaseIndex / phaseCount * math.PI * 2f;
                    float outward = math.radians(math.max(0f, patternAngle) * 0.5f);
                    quaternion outwardRotation = quaternion.AxisAngle(
                        new float3(-math.sin(azimuth), math.cos(azimuth), 0f),
                        outward);

                    rotation = math.mul(rotation, math.mul(tiltRotation, outwardRotation));
                    break;
                }
                case StageLightPatternEffect.Fan:
                    // The beams spread symmetrically about Y. Example: 3 beams at 60° give -30°,
                    // 0° and +30°. A single beam uses 0.5, which produces no spread.
                    float normalized = phaseCount > 1 ? (float)phaseIndex / (phaseCount - 1) : 0.5f;
                    quaternion outwardY = quaternion.RotateY(math.radians((normalized - 0.5f) * patternAngle));
                    rotation = math.mul(rotation, math.mul(tiltRotation, outwardY));
                    break;
            }
        }

        /// <summary>
        /// stableKey is only a fallback inside GetRandomDomainKey. The random colour depends on
        /// domainIndex, domainCount and randomSeed, and its alpha comes from colorA.w.
        /// </summary>
        public static float4 EvaluateColor(
            StageLightColorEffect effect,
            float normalizedTime,
            int domainIndex,
            int domainCount,
            int stableKey,
            float4 colorA,
            float4 colorB,
            uint randomSeed)
        {
            switch (effect)
            {
                case StageLightColorEffect.StaticColor:
                    return colorA;
                case StageLightColorEffect.RandomPerLight:
                case StageLightColorEffect.RandomPerBeam:
                    // RandomPerLight and RandomPerBeam compute the same thing here. Any difference
                    // between them comes from the domain index and count the caller passes in.
                    return RandomColor(GetRandomDomainKey(domainIndex, domainCount, stableKey), randomSeed, colorA.w);
                case StageLightColorEffect.PingPongColor:
                    // The ping-pong colour uses a per-domain phase, so the lights in a domain
                    // sweep between A and B at staggered times.
                    return math.lerp(colorA, colorB, Wave01(normalizedTime, Phase01(domainIndex, domainCount)));
                case StageLightColorEffect.Lerp:
                    return math.lerp(colorA, colorB, math.saturate(normalizedTime));
                default:
                    return colorA;
            }
        }

        public static bool IsRandomColorEffect(StageLightColorEffect effect)
        {
            return effect == StageLightColorEffect.RandomPerLight || effect == StageLightColorEffect.RandomPerBeam;
        }

        /// <summary>
        /// The domain count is raised to at least 1 and the index is clamped into range. The low
        /// intensity is floored at 0.
        /// </summary>
        public static float EvaluateIntensity(
            StageLightIntensityEffect effect,
            float normalizedTime,
            int domainIndex,
            int domainCount,
            float minIntensity,
            float maxIntensity)
        {
            int count = math.max(1, domainCount);
            int index = math.clamp(domainIndex, 0, count - 1);
            float lowIntensity = math.max(0f, minIntensity);
            float highIntensity;
            if (effect == StageLightIntensityEffect.Lerp)
            {
                // 큐의 minIntensity/maxIntensity 정의 순서를 보존해 Light별 Lerp 방향이 뒤집히지 않도록 한다.
                highIntensity = math.max(0f, maxIntensity);
            }
            else
            {
                // Outside Lerp, high is forced to be at least low. With min 5 and max 2 both ends
                // become 5. Lerp keeps max as written, so it can fade downward.
                highIntensity = math.max(lowIntensity, maxIntensity);
            }

            switch (effect)
            {
                case StageLightIntensityEffect.SpectrumBased:
                    return highIntensity;
                case StageLightIntensityEffect.PingPongIntensity:
                    // cueWeight rises from 0 to count and back once per cycle, lighting the lower
                    // indices first. Example: with 4 lights at t = 0.25 the weight is 2, so
                    // indices 0 and 1 get the high value.
                    float cueWeight = PingPong(normalizedTime * count * 2f, count);
                    return index < cueWeight ? highIntensity : lowIntensity;
                case StageLightIntensityEffect.Alternating:
                    // The step advances 2 × count times per cycle, and lights whose index plus
                    // step is even get the high value. Example: with 2 lights, t goes 0 to 0.99,
                    // the step goes 0 to 3, and the pair swaps four times.
                    int step = (int)math.floor(normalizedTime * count * 2f);
                    return ((index + step) & 1) == 0 ? highIntensity : lowIntensity;
                case StageLightIntensityEffect.WaveIntensity:
                    return math.lerp(lowIntensity, highIntensity, Wave01(normalizedTime, Phase01(index, count)));
                case StageLightIntensityEffect.Lerp:
                    return math.lerp(lowIntensity, highIntensity, math.saturate(normalizedTime));
                default:
                    // None, and any value not listed, returns a neutral 1 rather than the low or
                    // high intensity, so the caller can treat the result as a multiplier.
                    return 1f;
            }
        }

        /// <summary>
        /// Paired with TryGetNormalizedTime: elapsed minus this value equals the adjusted time used
        /// there. Example: start 2 with offset 0.5 gives 1.5.
        /// </summary>
        public static float GetEffectiveStartTimeSec(in StageLightCueElement cue)
        {
            return cue.startTimeSec - cue.timeOffsetSec;
        }

        /// <summary>
        /// The sign encodes the loop flag, negative meaning looping, so both fit in one float.
        /// Example: a looping 4 s cue gives -4. A one-shot with duration 0 gives 0.01.
        /// </summary>
        public static float GetSignedDurationSec(in StageLightCueElement cue)
        {
            float duration = math.max(0.01f, cue.durationSec);
            return cue.loop == 0 ? duration : -duration;
        }

        /// <summary>
        /// This overload always uses the group motion effect with the group angles and the group or
        /// shared radius.
        /// </summary>
        public static void WriteMotionGpuParams(
            in StageLightCueElement cue,
            int domainIndex,
            int domainCount,
            ref VolumetricLightBeamEntity.BeamStageLightGpuEffectData gpuEffect)
        {
            WriteMotionGpuParams(in cue, cue.groupMotionEffect, false, domainIndex, domainCount, ref gpuEffect);
        }

        public static void WriteMotionGpuParams(
            in StageLightCueElement cue,
            StageLightMotionEffect effect,
            int domainIndex,
            int domainCount,
            ref VolumetricLightBeamEntity.BeamStageLightGpuEffectData gpuEffect)
        {
            // Group phase와 Light phase가 같은 cue를 쓰더라도 서로 다른 축/반경을 사용할 수 있도록 명시한다.
            WriteMotionGpuParams(in cue, effect, true, domainIndex, domainCount, ref gpuEffect);
        }

        private static void WriteMotionGpuParams(
            in StageLightCueElement cue,
            StageLightMotionEffect effect,
            bool useLightAngles,
            int domainIndex,
            int domainCount,
            ref VolumetricLightBeamEntity.BeamStageLightGpuEffectData gpuEffect)
        {
            // None leaves gpuEffect untouched. The caller is responsible for any earlier contents
            // of the motion vectors.
            if (effect == StageLightMotionEffect.None)
            {
                return;
            }

            bool absoluteWorldRotation = cue.motionUsesAbsoluteWorldRotation != 0;
            SelectMotionAngles(
                useLightAngles ? cue.lightAngleA : cue.groupAngleA,
                useLightAngles ? cue.lightAngleB : cue.groupAngleB,
                cue.angleA,
                cue.angleB,
                out float3 angleA,
                out float3 angleB);

            // Component w carries -2 as a marker for absolute world rotation. Otherwise it holds a
            // non-negative radius, preferring lightMotionRadius for light motion, then
            // groupMotionRadius, when positive.
            gpuEffect.motionEffectParams0 = new float4(
                (byte)effect,
                math.max(0, domainIndex),
                math.max(1, domainCount),
                absoluteWorldRotation ? -2f : math.max(0f, useLightAngles && cue.lightMotionRadius > 0f ? cue.lightMotionRadius : cue.groupMotionRadius > 0f ? cue.groupMotionRadius : cue.motionRadius));
            // Vectors 1 and 2 carry the two selected angle triples in degrees, plus the effective
            // start and the signed duration, enough to rebuild the time curve.
            gpuEffect.motionEffectParams1 = new float4(angleA, GetEffectiveStartTimeSec(in cue));
            gpuEffect.motionEffectParams2 = new float4(angleB, GetSignedDurationSec(in cue));
        }

        /// <summary>
        /// The beam index is floored at 0 and the count at 1, the same ranges GetLightPhaseIndex
        /// and GetLightPhaseCount produce on the CPU.
        /// </summary>
        public static void WritePatternGpuParams(
            in StageLightCueElement cue,
            int beamIndex,
            int beamCount,
            ref VolumetricLightBeamEntity.BeamStageLightGpuEffectData gpuEffect)
        {
            if (cue.lightPatternEffect == StageLightPatternEffect.None)
            {
                return;
            }

            // None returns early and leaves the pattern vectors untouched. x holds the pattern
            // enum as a float, and w holds a radius floored at 0.
            gpuEffect.patternEffectParams0 = new float4(
                (float)cue.lightPatternEffect,
                math.max(0, beamIndex),
                math.max(1, beamCount),
                math.max(0f, cue.patternRadius));
            // The pattern angles are sent raw. Clamping the time and the Cone half-angle rule live
            // in ApplyLightPattern on the CPU side.
            gpuEffect.patternEffectParams1 = new float4(
                cue.patternAngleA,
                cue.patternAngleC,
                0f,
                GetEffectiveStartTimeSec(in cue));
            gpuEffect.patternEffectParams2 = new float4(
                cue.patternAngleB,
                0f,
                0f,
                GetSignedDurationSec(in cue));
        }

        // CPU fallback에서 시간 평가가 필요 없는 SpectrumBased 해상도는 GPU 전환을 막지 않게 별도 판단한다.
        public static float GetGpuStableIntensityScale(StageLightIntensityEffect effect, float minIntensity, float maxIntensity)
        {
            // For SpectrumBased this equals the high value EvaluateIntensity returns, max(max(0,
            // min), max), so the CPU and GPU agree. Every other effect gets 1.
            if (effect == StageLightIntensityEffect.SpectrumBased)
            {
                return math.max(math.max(0f, minIntensity), maxIntensity);
            }

            return 1f;
        }

        /// <summary>
        /// LaserRay beams are scaled 100 times; every other shape uses 1.
        /// </summary>
        public static float GetShapeIntensityMultiplier(StageLightBeamShape shape)
        {
            return shape == StageLightBeamShape.LaserRay ? 100f : 1f;
        }

        /// <summary>
        /// The key and the seed are XORed before hashing, so a new seed reshuffles every key while
        /// a fixed seed repeats the same value.
        /// </summary>
        public static float StableRandom01(int stableKey, uint randomSeed)
        {
            return Hash01((uint)stableKey ^ randomSeed);
        }

        /// <summary>
        /// The result depends only on the count and the clamped index. Equal positions in different
        /// domains therefore share a key. Example: count 1 and index 0 give ((17 × 31) ^ 1) × 31 ^
        /// 0 = 16306.
        /// </summary>
        public static int GetRandomDomainKey(int domainIndex, int domainCount, int fallbackStableKey)
        {
            int count = math.max(1, domainCount);
            int index = math.clamp(domainIndex, 0, count - 1);
            // Layer 전체와 Group 또는 Light 단위를 구분하되 한 리프의 Beam 지위는 섞지 않는다.
            int hash = 17;
            hash = unchecked(hash * 31 ^ count);
            hash = unchecked(hash * 31 ^ index);
            return hash == 0 ? fallbackStableKey : hash;
        }

        /// <summary>
        /// Every cue field is folded in, in a fixed order, with floats and strings going through
        /// GetHashCode. A field added to the cue but not folded in here cannot change the result.
        /// </summary>
        public static int ComputeCueStableHash(in StageLightCueElement cue)
        {
            int hash = 17;
            hash = HashCueField(hash, cue.enabled);
            hash = HashCueField(hash, cue.loop);
            hash = HashCueField(hash, cue.priority);
            hash = HashCueField(hash, cue.targetLayerIdHash);
            hash = HashCueField(hash, cue.targetGroupIdHash);
            hash = HashCueField(hash, cue.targetLightIdHash);
            hash = HashCueField(hash, cue.targetLayerId.GetHashCode());
            hash = HashCueField(hash, cue.targetGroupId.GetHashCode());
            hash = HashCueField(hash, cue.targetLightId.GetHashCode());
            hash = HashCueField(hash, cue.startTimeSec.GetHashCode());
            hash = HashCueField(hash, cue.durationSec.GetHashCode());
            hash = HashCueField(hash, cue.timeOffsetSec.GetHashCode());
            hash = HashCueField(hash, (int)cue.groupMotionEffect);
            hash = HashCueField(hash, (int)cue.lightMotionEffect);
            hash = HashCueField(hash, cue.motionUsesAbsoluteWorldRotation);
            hash = HashCueField(hash, (int)cue.lightPatternEffect);
            hash = HashCueField(hash, (int)cue.targetShape);
            hash = HashCueField(hash, (int)cue.groupColorEffect);
            hash = HashCueField(hash, (int)cue.lightColorEffect);
            hash = HashCueField(hash, (int)cue.groupIntensityEffect);
            hash = HashCueField(hash, (int)cue.lightIntensityEffect);
            hash = HashCueField(hash, cue.angleA.x.GetHashCode());
            hash = HashCueField(hash, cue.angleA.y.GetHashCode());
            hash = HashCueField(hash, cue.angleA.z.GetHashCode());
            hash = HashCueField(hash, cue.angleB.x.GetHashCode());
            hash = HashCueField(hash, cue.angleB.y.GetHashCode());
            hash = HashCueField(hash, cue.angleB.z.GetHashCode());
            hash = HashCueField(hash, cue.groupAngleA.x.GetHashCode());
            hash = HashCueField(hash, cue.groupAngleA.y.GetHashCode());
            hash = HashCueField(hash, cue.groupAngleA.z.GetHashCode());
            hash = HashCueField(hash, cue.groupAngleB.x.GetHashCode());
            hash = HashCueField(hash, cue.groupAngleB.y.GetHashCode());
            hash = HashCueField(hash, cue.groupAngleB.z.GetHashCode());
            hash = HashCueField(hash, cue.lightAngleA.x.GetHashCode());
            hash = HashCueField(hash, cue.lightAngleA.y.GetHashCode());
            hash = HashCueField(hash, cue.lightAngleA.z.GetHashCode());
            hash = HashCueField(hash, cue.lightAngleB.x.GetHashCode());
            hash = HashCueField(hash, cue.lightAngleB.y.GetHashCode());
            hash = HashCueField(hash, cue.lightAngleB.z.GetHashCode());
            hash = HashCueField(hash, cue.patternAngleA.GetHashCode());
            hash = HashCueField(hash, cue.patternAngleB.GetHashCode());
            hash = HashCueField(hash, cue.patternAngleC.GetHashCode());
            hash = HashCueField(hash, cue.motionRadius.GetHashCode());
            hash = HashCueField(hash, cue.groupMotionRadius.GetHashCode());
            hash = HashCueField(hash, cue.lightMotionRadius.GetHashCode());
            hash = HashCueField(hash, cue.patternRadius.GetHashCode());
            hash = HashCueField(hash, cue.groupColorA.x.GetHashCode());
            hash = HashCueField(hash, cue.groupColorA.y.GetHashCode());
            hash = HashCueField(hash, cue.groupColorA.z.GetHashCode());
            hash = HashCueField(hash, cue.groupColorA.w.GetHashCode());
            hash = HashCueField(hash, cue.groupColorB.x.GetHashCode());
            hash = HashCueField(hash, cue.groupColorB.y.GetHashCode());
            hash = HashCueField(hash, cue.groupColorB.z.GetHashCode());
            hash = HashCueField(hash, cue.groupColorB.w.GetHashCode());
            hash = HashCueField(hash, cue.lightColorA.x.GetHashCode());
            hash = HashCueField(hash, cue.lightColorA.y.GetHashCode());
            hash = HashCueField(hash, cue.lightColorA.z.GetHashCode());
            hash = HashCueField(hash, cue.lightColorA.w.GetHashCode());
            hash = HashCueField(hash, cue.lightColorB.x.GetHashCode());
            hash = HashCueField(hash, cue.lightColorB.y.GetHashCode());
            hash = HashCueField(hash, cue.lightColorB.z.GetHashCode());
            hash = HashCueField(hash, cue.lightColorB.w.GetHashCode());
            hash = HashCueField(hash, cue.groupMinIntensity.GetHashCode());
            hash = HashCueField(hash, cue.groupMaxIntensity.GetHashCode());
            hash = HashCueField(hash, cue.lightIntensityStart.GetHashCode());
            hash = HashCueField(hash, cue.lightIntensityEnd.GetHashCode());
            hash = HashCueField(hash, (int)cue.groupRandomSeed);
            hash = HashCueField(hash, (int)cue.lightRandomSeed);
            hash = HashCueField(hash, cue.colorA.x.GetHashCode());
            hash = HashCueField(hash, cue.colorA.y.GetHashCode());
            hash = HashCueField(hash, cue.colorA.z.GetHashCode());
            hash = HashCueField(hash, cue.colorA.w.GetHashCode());
            hash = HashCueField(hash, cue.colorB.x.GetHashCode());
            hash = HashCueField(hash, cue.colorB.y.GetHashCode());
            hash = HashCueField(hash, cue.colorB.z.GetHashCode());
            hash = HashCueField(hash, cue.colorB.w.GetHashCode());
            hash = HashCueField(hash, cue.minIntensity.GetHashCode());
            hash = HashCueField(hash, cue.maxIntensity.GetHashCode());
            hash = HashCueField(hash, (int)cue.randomSeed);
            return hash;
        }

        /// <summary>
        /// Each step is (current × 397) XOR value with unchecked wraparound, so the order in which
        /// fields are folded matters.
        /// </summary>
        private static int HashCueField(int current, int value)
        {
            return unchecked(current * 397 ^ value);
        }

        /// <summary>
        /// The hue and saturation come from the same seed XORed with different fixed constants, so
        /// the two draws differ. The value is fixed at 1, and saturation lies between 0.95 and 1,
        /// which gives bright, saturated colours.
        /// </summary>
        private static float4 RandomColor(int stableKey, uint randomSeed, float alpha)
        {
            uint seed = (uint)stableKey ^ randomSeed;
            float hue = Hash01(seed ^ 0x9E3779B9u);
            float saturation = math.lerp(0.95f, 1f, Hash01(seed ^ 0x85EBCA6Bu));
            float value = 1f;
            return new float4(HsvToRgb(hue, saturation, value), alpha);
        }

        /// <summary>
        /// Each field is 0 or 1, filled by ComputeActiveCueTraits. The FullBeam flags are set only
        /// together with their Cpu counterpart when the cue is also broad.
        /// </summary>
        public struct ActiveCueTraits
        {
            public byte hasCircleRotateMotion;
            public byte hasDirectLightHashCue;
            public byte hasFullBeamResolveCue;
            public byte hasCpuTransformTimeEffect;
            public byte hasCpuColorIntensityTimeEffect;
            public byte hasFullBeamTransformTimeEffect;
            public byte hasFullBeamColorIntensityTimeEffect;
        }

        // Atlas BeamShape에 연결된 PhotonLight 주요 파라미터 묶음.
        // hasProfile이 false이면 코드의 기본 BeamAsset 값이 그대로 사용된다.
        public struct StageLightShapeProfile
        {
            /// <summary>
            /// localScale is stored already sanitized by ResolveShapeProfile.
            /// </summary>
            public bool hasProfile;
            public float fallOffStart;
            public float fallOffEnd;
            public float spotAngleDeg;
            public float coneRadiusStart;
            public float fresnelPow;
            public float3 localScale;
        }

        /// <summary>
        /// The default shape never gets a profile. Otherwise the first enabled entry with the same
        /// shape wins, and later duplicates are ignored.
        /// </summary>
        public static StageLightShapeProfile ResolveShapeProfile(
            StageLightBeamShape shape,
            NativeArray<StageLightShapeProfileElement> profiles)
        {
            if (shape == default(StageLightBeamShape))
            {
                return new StageLightShapeProfile();
            }

            // A linear search, with no result returned when no enabled entry matches.
            for (int i = 0; i < profiles.Length; i++)
            {
                StageLightShapeProfileElement profile = profiles[i];
                if (profile.enabled == 0 || profile.shape != shape)
                {
                    continue;
                }

                return new StageLightShapeProfile
                {
                    hasProfile = true,
                    fallOffStart = profile.fallOffStart,
                    fallOffEnd = profile.fallOffEnd,
                    spotAngleDeg = profile.spotAngleDeg,
                    coneRadiusStart = profile.coneRadiusStart,
                    fresnelPow = profile.fresnelPow,
                    localScale = SanitizeProfileScale(profile.localScale),
                };
            }

            return new StageLightShapeProfile();
        }

        /// <summary>
        /// Scale is 1 on every axis without a profile. It is re-sanitized so a hand-built profile
        /// cannot deliver a zero-length scale.
        /// </summary>
        public static float3 ResolveShapeProfileScale(in StageLightShapeProfile profile)
        {
            return profile.hasProfile ? SanitizeProfileScale(profile.localScale) : new float3(1f, 1f, 1f);
        }

        /// <summary>
        /// Without a profile, cone and attenuation stay unchanged. With one, zero or negative spot
        /// angle, fall-off end and fresnel mean "keep the current value".
        /// </summary>
        public static void ApplyShapeProfile(
            in StageLightShapeProfile profile,
            ref VolumetricLightBeamEntity.BeamCone cone,
            ref VolumetricLightBeamEntity.BeamAttenuationData attenuation)
        {
            if (!profile.hasProfile)
            {
                return;
            }

            // Fall-off start is always overwritten, clamped to at least 0. A cone start radius of
            // 0 is also written, because only negative values are skipped.
            cone.spotAngleDeg = profile.spotAngleDeg > 0f ? profile.spotAngleDeg : cone.spotAngleDeg;
            cone.fallOffStart = math.max(0f, profile.fallOffStart);
            cone.fallOffEnd = profile.fallOffEnd > 0f ? profile.fallOffEnd : cone.fallOffEnd;
            if (profile.coneRadiusStart >= 0f)
            {
                cone.coneRadiusStart = profile.coneRadiusStart;
            }

            attenuation.fresnelPow = profile.fresnelPow > 0f ? profile.fresnelPow : attenuation.fresnelPow;
        }

        /// <summary>
        /// Derives the cone's runtime geometry and writes it only when a value moves beyond the
        /// NearlyEqual tolerances. It returns true exactly when runtime was changed.
        /// </summary>
        public static bool ApplyDerivedRuntime(
            in VolumetricLightBeamEntity.BeamCone cone,
            in VolumetricLightBeamEntity.BeamAttenuationData attenuation,
            ref VolumetricLightBeamEntity.BeamRuntimeState runtime)
        {
            // The geometry reaches past fall-off end by the largest tilt component, so a tilted
            // beam still fits inside the cone.
            float maxTiltOffset = math.max(math.abs(cone.tiltFactor.x), math.abs(cone.tiltFactor.y));
            float maxGeometryDistance = cone.fallOffEnd + maxTiltOffset;
            float tanHalfAngle = math.tan(math.radians(cone.spotAngleDeg) * 0.5f) * maxGeometryDistance;
            tanHalfAngle = math.max(tanHalfAngle, 0.0001f);
            // The end radius is at least 0.0001 and never smaller than the start radius, so the
            // cone never narrows along its length.
            tanHalfAngle = math.max(tanHalfAngle, cone.coneRadiusStart);

            // Example: distance 10, start radius 1 and end radius 3 give a ratio of 1/3 and an
            // apex 5 behind the start. When the ratio is about 1 the beam is a cylinder and the
            // apex is pushed to 1,000,000.
            float beamRatio = cone.coneRadiusStart / tanHalfAngle;
            float coneApexOffsetZ = math.abs(1f - beamRatio) < 0.0001f
                ? 1000000f
                : maxGeometryDistance * beamRatio / (1f - beamRatio);
            // This is the full opening angle of the cone's sides. Its half angle supplies the cos
            // and sin slope pair.
            float coneAngleRad = math.atan2(tanHalfAngle - cone.coneRadiusStart, maxGeometryDistance) * 2f;
            float halfSpotAngle = coneAngleRad * 0.5f;
            float2 coneSlopeCosSin = new float2(math.cos(halfSpotAngle), math.sin(halfSpotAngle));
            // Linear maps to 0 and Quadratic to 1. Any other mode uses the authored blend value.
            float attenuationLerpLinearQuad = attenuation.attenuation switch
            {
                VolumetricLightBeamEntity.BeamAttenuation.Linear => 0f,
                VolumetricLightBeamEntity.BeamAttenuation.Quadratic => 1f,
                _ => attenuation.attenuationBlend,
            };

            // Comparing before writing leaves runtime untouched for sub-tolerance changes, so the
            // return value signals only real updates.
            if (!NearlyEqual(runtime.maxGeometryDistance, maxGeometryDistance) ||
                !NearlyEqual(runtime.coneRadiusEnd, tanHalfAngle) ||
                !NearlyEqual(runtime.coneAngleRad, coneAngleRad) ||
                !NearlyEqual(runtime.coneApexOffsetZ, coneApexOffsetZ) ||
                !NearlyEqual(runtime.coneSlopeCosSin, coneSlopeCosSin) ||
                !NearlyEqual(runtime.attenuationLerpLinearQuad, attenuationLerpLinearQuad))
            {
                runtime.maxGeometryDistance = maxGeometryDistance;
                runtime.coneRadiusEnd = tanHalfAngle;
                runtime.coneAngleRad = coneAngleRad;
                runtime.coneApexOffsetZ = coneApexOffsetZ;
                runtime.coneSlopeCosSin = coneSlopeCosSin;
                runtime.attenuationLerpLinearQuad = attenuationLerpLinearQuad;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes nothing for the default shape or when there is no profile. The profile values are
        /// packed raw, without the keep-current rules of ApplyShapeProfile, and w of vector 0 is a
        /// constant 1.
        /// </summary>
        public static void WriteShapeProfileGpuParams(
            StageLightBeamShape shape,
            in StageLightShapeProfile profile,
            float startTimeSec,
            float durationSec,
            ref VolumetricLightBeamEntity.BeamStageLightGpuEffectData gpuEffect)
        {
            if (shape == default(StageLightBeamShape) || !profile.hasProfile)
            {
                return;
            }

            gpuEffect.shapeEffectParams0 = new float4((float)shape, startTimeSec, durationSec, 1f);
            gpuEffect.shapeEffectParams1 = new float4(
                profile.fallOffStart,
                profile.fallOffEnd,
                profile.spotAngleDeg,
                profile.coneRadiusStart);
            gpuEffect.shapeEffectParams2 = new float4(
                profile.fresnelPow,
                profile.localScale.x,
                profile.localScale.y,
                profile.localScale.z);
        }

        /// <summary>
        /// Light targeting takes precedence over group, and group over layer. A cue with no target
        /// is treated as group-owned.
        /// </summary>
        public static StageLightEffectOwner ResolveShapeOwner(in StageLightCueElement cue)
        {
            if (cue.targetLightIdHash != 0 || cue.targetLightId.Length > 0) return StageLightEffectOwner.Light;
            if (cue.targetGroupIdHash != 0 || cue.targetGroupId.Length > 0) return StageLightEffectOwner.Group;
            if (cue.targetLayerIdHash != 0 || cue.targetLayerId.Length > 0) return StageLightEffectOwner.Layer;
            return StageLightEffectOwner.Group;
        }

        // 편집 Runtime의 Shape 전용 BeamType 타입으로 변환한다.
        public static Elrenex.Features.Client.StageLight.ShapeBeamType ToShapeBeamType(StageLightBeamShape shape)
        {
            // A plain numeric cast, so both enums must keep the same underlying values for every
            // shape.
            return (Elrenex.Features.Client.StageLight.ShapeBeamType)shape;
        }

        /// <summary>
        /// The phase index is clamped to 0..count-1, so an out-of-range index cannot push the phase
        /// past the last light.
        /// </summary>
        public static int GetGroupPhaseIndex(in StageLightBeamBinding binding)
        {
            int count = GetGroupPhaseCount(in binding);
            return math.clamp(binding.groupLightIndex, 0, count - 1);
        }

        public static int GetGroupPhaseCount(in StageLightBeamBinding binding)
        {
            return math.max(1, binding.groupLightCount);
        }

        public static int GetLightPhaseIndex(in StageLightBeamBinding binding)
        {
            int count = GetLightPhaseCount(in binding);
            return math.clamp(binding.beamIndexInLight, 0, count - 1);
        }

        public static int GetLightPhaseCount(in StageLightBeamBinding binding)
        {
            return math.max(1, binding.lightBeamCount);
        }

        /// <summary>
        /// A quaternion of near-zero length becomes identity instead of being divided by zero.
        /// </summary>
        public static quaternion NormalizeQuaternion(quaternion q)
        {
            float lengthSq = math.lengthsq(q.value);
            return lengthSq > 1e-8f ? new quaternion(q.value / math.sqrt(lengthSq)) : quaternion.identity;
        }

        /// <summary>
        /// Each near-zero axis is replaced by 1 on its own, and negative axes keep their sign.
        /// Example: (0, 2, 0) becomes (1, 2, 1).
        /// </summary>
        public static float3 SanitizeScale(float3 scale)
        {
            if (math.abs(scale.x) < 0.0001f) scale.x = 1f;
            if (math.abs(scale.y) < 0.0001f) scale.y = 1f;
            if (math.abs(scale.z) < 0.0001f) scale.z = 1f;
            return scale;
        }

        /// <summary>
        /// A zero-length vector becomes (1, 1, 1). Otherwise each axis is floored at 0.0001, so
        /// negatives become tiny. Example: (0, 2, 0) becomes (0.0001, 2, 0.0001), unlike
        /// SanitizeScale.
        /// </summary>
        public static float3 SanitizeProfileScale(float3 scale)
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
        /// Scalars compare within 0.0001. The vector overloads compare squared distance against
        /// 1e-6, a distance of about 0.001.
        /// </summary>
        public static bool NearlyEqual(float a, float b)
        {
            return math.abs(a - b) <= 0.0001f;
        }

        public static bool NearlyEqual(float2 a, float2 b)
        {
            return math.lengthsq(a - b) <= 1e-6f;
        }

        public static bool NearlyEqual(float3 a, float3 b)
        {
            return math.lengthsq(a - b) <= 1e-6f;
        }

        public static bool NearlyEqual(float4 a, float4 b)
        {
            return math.lengthsq(a - b) <= 1e-6f;
        }

        /// <summary>
        /// Components are compared directly, so q and -q, which describe the same rotation, compare
        /// unequal.
        /// </summary>
        public static bool NearlyEqual(quaternion a, quaternion b)
        {
            return math.lengthsq(a.value - b.value) <= 1e-6f;
        }

        /// <summary>
        /// Boolean and enum fields are compared exactly, and numeric fields within the scalar or
        /// vector tolerances.
        /// </summary>
        public static bool NearlyEqual(in VolumetricLightBeamEntity.BeamCone a, in VolumetricLightBeamEntity.BeamCone b)
        {
            return a.spotAngleFromAttachedLight == b.spotAngleFromAttachedLight &&
                   NearlyEqual(a.spotAngleDeg, b.spotAngleDeg) &&
                   NearlyEqual(a.coneRadiusStart, b.coneRadiusStart) &&
                   NearlyEqual(a.fallOffStart, b.fallOffStart) &&
                   NearlyEqual(a.fallOffEnd, b.fallOffEnd) &&
                   NearlyEqual(a.cameraClippingDistance, b.cameraClippingDistance) &&
                   NearlyEqual(a.tiltFactor, b.tiltFactor) &&
                   NearlyEqual(a.skewingForward, b.skewingForward);
        }

        public static bool NearlyEqual(in VolumetricLightBeamEntity.BeamAttenuationData a, in VolumetricLightBeamEntity.BeamAttenuationData b)
        {
            return a.attenuation == b.attenuation &&
                   NearlyEqual(a.attenuationBlend, b.attenuationBlend) &&
                   NearlyEqual(a.fresnelPow, b.fresnelPow) &&
                   NearlyEqual(a.glareFrontal, b.glareFrontal) &&
                   NearlyEqual(a.glareBehind, b.glareBehind) &&
                   NearlyEqual(a.depthBlendDistance, b.depthBlendDistance);
        }

        public static bool NearlyEqual(in VolumetricLightBeamEntity.BeamStageLightGpuEffectData a,
                                       in VolumetricLightBeamEntity.BeamStageLightGpuEffectData b)
        {
            return NearlyEqual(a.colorAAndStartTime, b.colorAAndStartTime) &&
                   NearlyEqual(a.colorBAndDuration, b.colorBAndDuration) &&
                   NearlyEqual(a.colorEffectParams, b.colorEffectParams) &&
                   NearlyEqual(a.intensityEffectParams0, b.intensityEffectParams0) &&
                   NearlyEqual(a.intensityEffectParams1, b.intensityEffectParams1) &&
                   NearlyEqual(a.lightIntensityEffectParams0, b.lightIntensityEffectParams0) &&
                   NearlyEqual(a.lightIntensityEffectParams1, b.lightIntensityEffectParams1) &&
                   NearlyEqual(a.motionEffectParams0, b.motionEffectParams0) &&
                   NearlyEqual(a.motionEffectParams1, b.motionEffectParams1) &&
                   NearlyEqual(a.motionEffectParams2, b.motionEffectParams2) &&
                   NearlyEqual(a.patternEffectParams0, b.patternEffectParams0) &&
                   NearlyEqual(a.patternEffectParams1, b.patternEffectParams1) &&
                   NearlyEqual(a.patternEffectParams2, b.patternEffectParams2) &&
                   NearlyEqual(a.shapeEffectParams0, b.shapeEffectParams0) &&
                   NearlyEqual(a.shapeEffectParams1, b.shapeEffectParams1) &&
                   NearlyEqual(a.shapeEffectParams2, b.shapeEffectParams2);
        }

        public static bool NearlyEqual(in VolumetricLightBeamEntity.BeamPhotometry a, in VolumetricLightBeamEntity.BeamPhotometry b)
        {
            return NearlyEqual(a.colorFlatLinear, b.colorFlatLinear) &&
                   NearlyEqual(a.gradientColor0, b.gradientColor0) &&
                   NearlyEqual(a.gradientColor1, b.gradientColor1) &&
                   NearlyEqual(a.gradientColor2, b.gradientColor2) &&
                   NearlyEqual(a.gradientColor3, b.gradientColor3) &&
                   NearlyEqual(a.intensityInside, b.intensityInside) &&
                   NearlyEqual(a.intensityOutside, b.intensityOutside) &&
                   NearlyEqual(a.intensityMultiplier, b.intensityMultiplier) &&
                   a.intensityFromAttachedLight == b.intensityFromAttachedLight &&
                   a.colorFromAttachedLight == b.colorFromAttachedLight &&
                   a.intensityAdvanced == b.intensityAdvanced;
        }

        /// <summary>
        /// Each column compares squared distance against 1e-8, a distance of about 0.0001 per
        /// column.
        /// </summary>
        public static bool NearlyEqual(in float4x4 a, in float4x4 b)
        {
            return math.lengthsq(a.c0 - b.c0) <= 1e-8f &&
                   math.lengthsq(a.c1 - b.c1) <= 1e-8f &&
                   math.lengthsq(a.c2 - b.c2) <= 1e-8f &&
                   math.lengthsq(a.c3 - b.c3) <= 1e-8f;
        }
        /// <summary>
        /// A count of 1 or less gives phase 0. Otherwise the index is spread over 0..1. Example:
        /// count 5, index 4 gives 1, which Wave01 treats the same as phase 0.
        /// </summary>
        private static float Phase01(int index, int count)
        {
            if (count <= 1)
            {
                return 0f;
            }

            return math.saturate(index / (float)(count - 1));
        }

        /// <summary>
        /// The result is a sine in 0..1 with period 1. It is 0.5 at t = phase and 1 at t = phase +
        /// 0.25.
        /// </summary>
        private static float Wave01(float normalizedTime, float phase01)
        {
            return (math.sin((normalizedTime - phase01) * math.PI * 2f) + 1f) * 0.5f;
        }

        /// <summary>
        /// A triangle wave with period 2: it is 0 at even inputs and 1 at odd ones. Example: 0.5
        /// gives 0.5.
        /// </summary>
        private static float PingPong01(float value)
        {
            return 1f - math.abs(math.frac(value * 0.5f) * 2f - 1f);
        }

        /// <summary>
        /// A triangle from 0 up to length and back, with period 2 × length. The length is floored
        /// at 0.0001 to avoid a division by zero.
        /// </summary>
        private static float PingPong(float value, float length)
        {
            length = math.max(0.0001f, length);
            float repeated = math.frac(value / (length * 2f)) * length * 2f;
            return length - math.abs(repeated - length);
        }

        /// <summary>
        /// Integer shift-multiply mixing rounds spread the input bits before the low 24 bits are
        /// scaled.
        /// </summary>
        private static float Hash01(uint value)
        {
            value ^= value >> 16;
            value *= 0x7FEB352Du;
            value ^= value >> 15;
            value *= 0x846CA68Bu;
            value ^= value >> 16;
            // Dividing the low 24 bits by 2^24 - 1 gives a result in 0..1 inclusive.
            return (value & 0x00FFFFFFu) / 16777215f;
        }

        /// <summary>
        /// Each channel is a hue ramp shifted by a third. Saturation blends from white and value
        /// scales the result. Example: hue 0 gives p = (3, 1, 1), which maps to pure red.
        /// </summary>
        private static float3 HsvToRgb(float hue, float saturation, float value)
        {
            float3 p = math.abs(math.frac(hue + new float3(0f, 2f / 3f, 1f / 3f)) * 6f - 3f);
            float3 rgb = math.lerp(new float3(1f), math.saturate(p - 1f), math.saturate(saturation));
            return value * rgb;
        }

        /// <summary>
        /// Degrees are converted to radians and applied in XYZ Euler order.
        /// </summary>
        private static quaternion EulerDeg(float3 degrees)
        {
            return quaternion.EulerXYZ(math.radians(degrees));
        }
    }
}
