/*
 * Turns a stage-light timeline JSON string into two sorted lists of unmanaged cue structs, one for
 * beam cues and one for shader cues. TryParse hashes the raw text, deserializes it into the Json
 * model classes and then rewrites legacy field layouts in place with the typed Normalize
 * overloads. If either step throws, it reparses the text as a JObject, applies the JToken
 * Normalize overloads to the raw tree and binds that instead. Each enabled cue then yields beam
 * cues through BuildCue and shader cues through TryBuildShaderCueCore, which resolve
 * target-over-cue fallbacks and convert strings to enums, linear colors, fixed strings and hashes.
 * Both lists are sorted by priority, then by start time; the only state kept between calls is the
 * one-shot legacy warning flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

namespace StagelightEntitySystemRefactor
{
    /// <summary>
    /// All members are static, and the results of a parse depend only on the input string.
    /// </summary>
    public static class StageLightTimelineJsonModel
    {
        /// <summary>
        /// Set the first time a legacy groupColor type of RandomPerBeam is rewritten on the JObject
        /// path, so the warning is logged once for as long as the static field stays set rather
        /// than once per cue; the typed path renames the same value without logging.
        /// </summary>
        private static bool s_WarnedLegacyGroupRandomPerBeam;

        /// <summary>
        /// Beam-only overload: it parses into a throwaway shader list and reports success only when
        /// at least one beam cue came out. A timeline holding only shader cues therefore returns
        /// false here, even though the full overload returns true for it.
        /// </summary>
        public static bool TryParse(string json, List<StageLightCueElement> result, out int sourceHash)
        {
            var shaderResult = new List<StageLightShaderCueElement>();
            return TryParse(json, result, shaderResult, out sourceHash) && result.Count > 0;
        }

        /// <summary>
        /// Clears both lists first, so entries from an earlier call never survive a failed parse.
        /// sourceHash is set before any check, so callers get it even when parsing fails; for null
        /// or empty json it is 0. Returns true when either list ends up non-empty.
        /// </summary>
        public static bool TryParse(string json, List<StageLightCueElement> result, List<StageLightShaderCueElement> shaderResult, out int sourceHash)
        {
            result.Clear();
            shaderResult.Clear();
            // The hash covers the exact raw text, so a whitespace-only change still changes it,
            // and whitespace-only text hashes to a non-zero value even though the parse fails just
            // below.
            sourceHash = Fnv1a(json);
            if (string.IsNullOrWhiteSpace(json))
            {
                return false;
            }

            StageLightTimelineJson timeline;
            // First attempt: typed deserialization followed by in-place normalization of the
            // object model. An exception from either step falls through to the JObject path; for
            // example, a shader target whose intensity is a bare number cannot bind to the
            // object-typed intensity field, while the JObject path moves it to
            // shaderIntensityValue first.
            try
            {
                timeline = JsonConvert.DeserializeObject<StageLightTimelineJson>(json);
                // NormalizeTimeline tolerates a null timeline, which the check after the try block
                // then rejects.
                NormalizeTimeline(timeline);
            }
            catch
            {
                try
                {
                    // Fallback: the raw token tree is rewritten before binding, so values that the
                    // typed model cannot take are moved to fields it can. NormalizeTimeline is not
                    // run on this result; the JObject overloads apply their own versions of its
                    // rewrites on the tokens instead.
                    timeline = NormalizeTimelineJsonToObject(json).ToObject<StageLightTimelineJson>();
                }
                catch
                {
                    return false;
                }
            }

            // A root that binds to null, or a timeline with no cues, counts as a failure even
            // though the JSON itself was read.
            if (timeline == null || timeline.cues == null || timeline.cues.Count == 0)
            {
                return false;
            }

            // The cue index i serves as the default priority and as part of the shader cue hash,
            // so reordering cues in the JSON changes both.
            for (int i = 0; i < timeline.cues.Count; i++)
            {
                StageLightTimelineCueJson cue = timeline.cues[i];
                // A disabled cue produces nothing, neither beam cues nor shader cues.
                if (cue == null || cue.disabled)
                {
                    continue;
                }

                // When a cue has targets, its own beam fields only act as fallbacks for those
                // targets and never make a beam cue of their own; a cue whose targets are all
                // shader targets therefore yields no beam cue at all.
                if (cue.targets != null && cue.targets.Count > 0)
                {
                    for (int j = 0; j < cue.targets.Count; j++)
                    {
                        StageLightTimelineTargetJson target = cue.targets[j];
                        if (target == null)
                        {
                            continue;
                        }

                        // A target with a non-blank key is treated as a shader target even inside
                        // the beam targets list, and it never yields a beam cue.
                        if (IsShaderTimelineTarget(target))
                        {
                            if (TryBuildShaderCue(cue, target, i, j, out StageLightShaderCueElement shaderCue))
                            {
                                shaderResult.Add(shaderCue);
                            }
                            continue;
                        }

                        // Each remaining target yields exactly one beam cue, with gaps filled from
                        // the cue-level fields inside BuildCue.
                        result.Add(BuildCue(cue, target, i));
                    }
                }
                else if (HasBeamCuePayload(cue))
                {
                    // A cue without targets makes a single beam cue only when it names an id or
                    // carries some beam effect, as HasBeamCuePayload decides; a cue that holds
                    // only shader data adds nothing here.
                    result.Add(BuildCue(cue, null, i));
                }

                // shaderTargets are handled independently of targets, so one cue can produce beam
                // and shader cues together. j restarts at 0 here, so a shaderTargets entry and a
                // targets entry at the same position share cueIndex and targetIndex in the hash
                // and differ only by key, ids and name.
                if (cue.shaderTargets != null && cue.shaderTargets.Count > 0)
                {
                    for (int j = 0; j < cue.shaderTargets.Count; j++)
                    {
                        StageLightTimelineShaderTargetJson target = cue.shaderTargets[j];
                        if (target == null)
                        {
                            continue;
                        }

                        if (TryBuildShaderCue(cue, target, i, j, out StageLightShaderCueElement shaderCue))
                        {
                            shaderResult.Add(shaderCue);
                        }
                    }
                }
            }

            // List.Sort is not stable, so cues with equal priority and equal start time may come
            // out in any order relative to each other.
            result.Sort(CompareCuePriorityThenStart);
            shaderResult.Sort(CompareShaderCuePriorityThenStart);
            return result.Count > 0 || shaderResult.Count > 0;
        }

        /// <summary>
        /// Typed-path normalization, run right after deserialization. It rewrites the model in
        /// place so that the Resolve helpers see one layout: plain motion, color and intensity are
        /// copied into group or light slots, usePatternLight is applied, the legacy RandomPerBeam
        /// type is migrated, and intensity ranges are filled from start and end or the reverse.
        /// </summary>
        private static void NormalizeTimeline(StageLightTimelineJson timeline)
        {
            if (timeline == null || timeline.cues == null)
            {
                return;
            }

            for (int i = 0; i < timeline.cues.Count; i++)
            {
                StageLightTimelineCueJson cue = timeline.cues[i];
                if (cue == null)
                {
                    continue;
                }

                // Order matters: the direct effects are copied first, so NormalizeOwnedEffects
                // also sees a groupColor or a lightIntensity that was filled from the plain
                // fields, since these slots then hold the very same objects.
                NormalizeDirectTargetEffects(cue);
                NormalizeUsePatternLight(cue);
                NormalizeOwnedEffects(cue);
                if (cue.targets != null)
                {
                    for (int j = 0; j < cue.targets.Count; j++)
                    {
                        StageLightTimelineTargetJson target = cue.targets[j];
                        // Shader targets in the "targets" list get the shader rules here, and not
                        // the beam rules, so that they match an identical shaderTargets entry.
                        if (target == null)
                        {
                            continue;
                        }

                        if (IsShaderTimelineTarget(target))
                        {
                            // A mode of 0 is taken as unset and replaced by -1, the same value
                            // NormalizeShaderTarget uses, so on the typed path an explicit mode of
                            // 0 in the JSON does not survive.
                            if (target.mode == 0)
                            {
                                target.mode = -1;
                            }

                            NormalizeGroupIntensity(target.intensity);
                            continue;
                        }

                        // The target is non-null here, so only the target's own lightId decides
                        // between the light and group slots; a lightId that sits on the cue does
                        // not turn its targets into light targets.
                        NormalizeDirectTargetEffects(cue, target);
                        NormalizeUsePatternLight(target);
                        NormalizeOwnedEffects(target);
                    }
                }

                if (cue.shaderTargets != null)
                {
                    for (int j = 0; j < cue.shaderTargets.Count; j++)
                    {
                        NormalizeShaderTarget(cue.shaderTargets[j]);
                    }
                }
            }
        }

        /// <summary>
        /// With a lightId the cue addresses a single light: the group fields, then the plain
        /// fields, fill any empty light slot, and an existing light value always wins. Without one,
        /// the plain fields only fill empty group slots. In the light case the group fields stay
        /// set, but the Resolve helpers ignore them because HasDirectLightId is then true.
        /// </summary>
        private static void NormalizeDirectTargetEffects(StageLightTimelineCueJson cue)
        {
            if (cue == null)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(cue.lightId))
            {
                // ToLightMotion copies only start, end, angleA and angleB, so a motion's type and
                // radius are dropped when it becomes a light motion.
                cue.lightMotion = cue.lightMotion ?? ToLightMotion(cue.groupMotion ?? cue.motion);
                cue.lightColor = cue.lightColor ?? (cue.groupColor ?? cue.color);
                cue.lightIntensity = cue.lightIntensity ?? (cue.groupIntensity ?? cue.intensity);
                return;
            }

            cue.groupMotion = cue.groupMotion ?? cue.motion;
            cue.groupColor = cue.groupColor ?? cue.color;
            cue.groupIntensity = cue.groupIntensity ?? cue.intensity;
        }

        /// <summary>
        /// Target-level twin of the cue overload with the same precedence; the lightId check also
        /// looks at the cue only when target is null, which never happens for a non-null target.
        /// </summary>
        private static void NormalizeDirectTargetEffects(StageLightTimelineCueJson cue, StageLightTimelineTargetJson target)
        {
            if (target == null)
            {
                return;
            }

            if (HasDirectLightId(cue, target))
            {
                target.lightMotion = target.lightMotion ?? ToLightMotion(target.groupMotion ?? target.motion);
                target.lightColor = target.lightColor ?? (target.groupColor ?? target.color);
                target.lightIntensity = target.lightIntensity ?? (target.groupIntensity ?? target.intensity);
                return;
            }

            target.groupMotion = target.groupMotion ?? target.motion;
            target.groupColor = target.groupColor ?? target.color;
            target.groupIntensity = target.groupIntensity ?? target.intensity;
        }

        /// <summary>
        /// usePatternLight works as a three-state switch: when it is absent, pattern stays as
        /// deserialized; false deletes any pattern; true keeps the given pattern or supplies the
        /// default cone.
        /// </summary>
        private static void NormalizeUsePatternLight(StageLightTimelineCueJson cue)
        {
            if (cue == null || !cue.usePatternLight.HasValue)
            {
                return;
            }

            if (!cue.usePatternLight.Value)
            {
                cue.pattern = null;
                return;
            }

            cue.pattern = cue.pattern ?? CreateDefaultPattern();
        }

        /// <summary>
        /// Same three-state rule for a target. A target pattern removed here is still replaced by
        /// the cue's pattern in BuildCue, through target?.pattern ?? cue.pattern.
        /// </summary>
        private static void NormalizeUsePatternLight(StageLightTimelineTargetJson target)
        {
            if (target == null || !target.usePatternLight.HasValue)
            {
                return;
            }

            if (!target.usePatternLight.Value)
            {
                target.pattern = null;
                return;
            }

            target.pattern = target.pattern ?? CreateDefaultPattern();
        }

        /// <summary>
        /// Default used when usePatternLight is true but no pattern is given. Its 0 and 45 angles
        /// are also what ResolvePatternAngleA and ResolvePatternAngleB return when the pattern is
        /// missing.
        /// </summary>
        private static StageLightTimelinePatternJson CreateDefaultPattern()
        {
            return new StageLightTimelinePatternJson
            {
                type = "Cone",
                angleA = 0f,
                angleB = 45f,
                angleC = 0f
            };
        }

        /// <summary>
        /// Applies the legacy-type migration and the range fills to every effect the cue owns. The
        /// plain intensity is normalized with the group rule alongside groupIntensity, because
        /// without a lightId it serves as the group fallback.
        /// </summary>
        private static void NormalizeOwnedEffects(StageLightTimelineCueJson cue)
        {
            if (cue == null)
            {
                return;
            }

            NormalizeGroupColor(cue.groupColor);
            NormalizeLightColor(cue.lightColor);
            NormalizeGroupIntensity(cue.groupIntensity);
            NormalizeGroupIntensity(cue.intensity);
            NormalizeLightIntensity(cue.lightIntensity);
        }

        private static void NormalizeOwnedEffects(StageLightTimelineTargetJson target)
        {
            if (target == null)
            {
                return;
            }

            NormalizeGroupColor(target.groupColor);
            NormalizeLightColor(target.lightColor);
            NormalizeGroupIntensity(target.groupIntensity);
            NormalizeGroupIntensity(target.intensity);
            NormalizeLightIntensity(target.lightIntensity);
        }

        /// <summary>
        /// Shader targets only need the mode default and the group intensity fill; their min and
        /// max later form the shader intensity range in TryBuildShaderCueCore.
        /// </summary>
        private static void NormalizeShaderTarget(StageLightTimelineShaderTargetJson target)
        {
            if (target == null)
            {
                return;
            }

            if (target.mode == 0)
            {
                target.mode = -1;
            }

            NormalizeGroupIntensity(target.intensity);
        }

        /// <summary>
        /// Group colors can only be random per light. The legacy RandomPerBeam value is renamed so
        /// that ToGroupColorEffect maps it to RandomPerLight, since that mapping has no case for
        /// RandomPerBeam and would give None.
        /// </summary>
        private static void NormalizeGroupColor(StageLightTimelineColorJson color)
        {
            if (color == null)
            {
                return;
            }

            if (string.Equals(color.type, "RandomPerBeam", StringComparison.OrdinalIgnoreCase))
            {
                color.type = "RandomPerLight";
            }
        }

        /// <summary>
        /// On a light color, RandomPerBeam is recorded as the UsedRandomPerBeams flag that
        /// ResolveLightColorEffect reads. The type string is left unchanged, and the flag is only
        /// ever set here, never cleared.
        /// </summary>
        private static void NormalizeLightColor(StageLightTimelineColorJson color)
        {
            if (color == null)
            {
                return;
            }

            if (string.Equals(color.type, "RandomPerBeam", StringComparison.OrdinalIgnoreCase))
            {
                color.UsedRandomPerBeams = true;
            }
        }

        /// <summary>
        /// Group intensity is a min..max range, and a non-positive bound is taken from start or end
        /// when those are positive. Example: {start:0.2,end:0.8} becomes min 0.2 and max 0.8, while
        /// {min:0.5,start:0.2} keeps min 0.5.
        /// </summary>
        private static void NormalizeGroupIntensity(StageLightTimelineIntensityJson intensity)
        {
            if (intensity == null)
            {
                return;
            }

            if (intensity.min <= 0f && intensity.start > 0f)
            {
                intensity.min = intensity.start;
            }
            if (intensity.max <= 0f && intensity.end > 0f)
            {
                intensity.max = intensity.end;
            }
        }

        /// <summary>
        /// Mirror of the group rule for light intensity, which uses start and end: a non-positive
        /// start or end is filled from a positive min or max. Example: {min:0.3,max:1} gains start
        /// 0.3 and end 1.
        /// </summary>
        private static void NormalizeLightIntensity(StageLightTimelineIntensityJson intensity)
        {
            if (intensity == null)
            {
                return;
            }

            if (intensity.start <= 0f && intensity.min > 0f)
            {
                intensity.start = intensity.min;
            }
            if (intensity.end <= 0f && intensity.max > 0f)
            {
                intensity.end = intensity.max;
            }
        }

        /// <summary>
        /// JObject fallback, used when typed deserialization throws. It edits the parsed tree in
        /// place and returns the root. A root without a cues array is returned untouched, so
        /// ToObject still runs and the null-cues check in TryParse rejects it; JObject.Parse throws
        /// on JSON that is not an object, which the caller's catch turns into false.
        /// </summary>
        private static JObject NormalizeTimelineJsonToObject(string json)
        {
            JObject root = JObject.Parse(json);
            if (!(root["cues"] is JArray cues))
            {
                return root;
            }

            foreach (JToken cueToken in cues)
            {
                if (cueToken is JObject cue)
                {
                    NormalizeDirectTargetEffects(cue);
                    NormalizeUsePatternLight(cue);
                    NormalizeOwnedColorEffects(cue);
                }

                if (cueToken?["targets"] is JArray targets)
                {
                    foreach (JToken targetToken in targets)
                    {
                        if (targetToken is not JObject target)
                        {
                            continue;
                        }

                        // On this path a target counts as a shader target when it has either a key
                        // or a materialName. NormalizeShaderTarget copies materialName into key,
                        // so IsShaderTimelineTarget agrees with this test after binding.
                        if (target["key"] != null || target["materialName"] != null)
                        {
                            NormalizeShaderTarget(target);
                            continue;
                        }

                        NormalizeDirectTargetEffects(target);
                        NormalizeUsePatternLight(target);
                        NormalizeOwnedColorEffects(target);
                    }
                }

                if (cueToken?["shaderTargets"] is JArray shaderTargets)
                {
                    foreach (JToken targetToken in shaderTargets)
                    {
                        if (targetToken is JObject target)
                        {
                            NormalizeShaderTarget(target);
                        }
                    }
                }
            }

            return root;
        }

        /// <summary>
        /// A string color, or a string or numeric intensity, on a shader target is moved into the
        /// dedicated shader fields, so it no longer collides with the object-shaped color and
        /// intensity fields of the target model. mode defaults to -1 only when the key is absent,
        /// so an explicit 0 survives this path.
        /// </summary>
        private static void NormalizeShaderTarget(JObject target)
        {
            JToken key = target["key"];
            JToken materialName = target["materialName"];
            if (key == null && materialName != null)
            {
                target["key"] = materialName.DeepClone();
            }

            MoveStringField(target, "color", "shaderColor");
            NormalizeShaderIntensityField(target);

            if (target["mode"] == null)
            {
                target["mode"] = -1;
            }
        }

        /// <summary>
        /// Token version of the direct-effect fold. With a lightId, group objects, then PascalCase
        /// and camelCase plain objects, are cloned into empty light slots, and the group keys are
        /// then deleted, so nothing resolves as a group effect. Without a lightId, plain motion
        /// fills groupMotion, and PascalCase Color and Intensity fill their camelCase keys.
        /// </summary>
        private static void NormalizeDirectTargetEffects(JObject target)
        {
            bool hasLightId = HasNonEmptyString(target["lightId"]);
            // Setting the hasStart and hasEnd flags is idempotent. Flagging before the moves means
            // clones carry the flags, and the calls after the moves cover the objects that arrived
            // in new slots.
            NormalizeEffectStartEnd(target["motion"]);
            NormalizeEffectStartEnd(target["groupMotion"]);
            NormalizeEffectStartEnd(target["lightMotion"]);

            if (hasLightId)
            {
                MoveObjectFieldIfMissing(target, "groupMotion", "lightMotion");
                MoveObjectFieldIfMissing(target, "motion", "lightMotion");
                MoveObjectFieldIfMissing(target, "groupColor", "lightColor");
                MoveObjectFieldIfMissing(target, "groupIntensity", "lightIntensity");
                MoveObjectFieldIfMissing(target, "Color", "lightColor");
                MoveObjectFieldIfMissing(target, "color", "lightColor");
                MoveObjectFieldIfMissing(target, "Intensity", "lightIntensity");
                MoveObjectFieldIfMissing(target, "intensity", "lightIntensity");
                NormalizeEffectStartEnd(target["lightMotion"]);
                NormalizeEffectStartEnd(target["lightColor"]);
                NormalizeEffectStartEnd(target["lightIntensity"]);
                NormalizeEffectStartEnd(target["groupColor"]);
                NormalizeEffectStartEnd(target["groupIntensity"]);
                // The group keys are removed only after they have been cloned into light slots;
                // the typed NormalizeDirectTargetEffects keeps them instead.
                target.Remove("groupMotion");
                target.Remove("groupColor");
                target.Remove("groupIntensity");
                return;
            }

            // Plain color and intensity stay under their own keys here, because ResolveGroupColor
            // and ResolveGroupIntensity fall back to them after the group fields.
            MoveObjectFieldIfMissing(target, "motion", "groupMotion");
            MoveObjectFieldIfMissing(target, "Color", "color");
            MoveObjectFieldIfMissing(target, "Intensity", "intensity");
            NormalizeEffectStartEnd(target["groupMotion"]);
            NormalizeEffectStartEnd(target["color"]);
            NormalizeEffectStartEnd(target["intensity"]);
            NormalizeEffectStartEnd(target["lightColor"]);
            NormalizeEffectStartEnd(target["lightIntensity"]);
            NormalizeEffectStartEnd(target["groupColor"]);
            NormalizeEffectStartEnd(target["groupIntensity"]);
        }

        /// <summary>
        /// Token counterpart of NormalizeOwnedEffects. Each helper skips values that are not JSON
        /// objects, so a missing key or a scalar in one of these slots is left as it is.
        /// </summary>
        private static void NormalizeOwnedColorEffects(JObject owner)
        {
            NormalizeGroupColor(owner["groupColor"]);
            NormalizeLightColor(owner["lightColor"]);
            NormalizeGroupIntensity(owner["groupIntensity"]);
            NormalizeGroupIntensity(owner["intensity"]);
            NormalizeLightIntensity(owner["lightIntensity"]);
        }

        private static void NormalizeGroupColor(JToken token)
        {
            if (!(token is JObject color))
            {
                return;
            }

            // The match ignores case. The warning is logged only on the first match, while the
            // rename happens every time.
            string type = color["type"]?.Value<string>();
            if (string.Equals(type, "RandomPerBeam", StringComparison.OrdinalIgnoreCase))
            {
                if (!s_WarnedLegacyGroupRandomPerBeam)
                {
                    s_WarnedLegacyGroupRandomPerBeam = true;
                    UnityEngine.Debug.LogWarning("[StagelightEntitySystemRefactor/Timeline] Legacy groupColor.type=RandomPerBeam is migrated to RandomPerLight. New data must use groupColor.type=RandomPerLight; per-beam random belongs to lightColor.UsedRandomPerBeams.");
                }

                color["type"] = "RandomPerLight";
            }
        }

        /// <summary>
        /// Leaves only one spelling of the per-beam flag. A lowercase usedRandomPerBeams is copied
        /// when UsedRandomPerBeams is absent; otherwise the flag is derived from type ==
        /// RandomPerBeam; the lowercase key is then removed. Example: {type:"RandomPerBeam"} gains
        /// UsedRandomPerBeams true, while {usedRandomPerBeams:false,type:"RandomPerBeam"} keeps
        /// false.
        /// </summary>
        private static void NormalizeLightColor(JToken token)
        {
            if (!(token is JObject color))
            {
                return;
            }

            JToken camelCase = color["UsedRandomPerBeams"];
            JToken snakeCase = color["usedRandomPerBeams"];
            if (camelCase == null && snakeCase != null)
            {
                color["UsedRandomPerBeams"] = snakeCase.DeepClone();
            }

            if (color["UsedRandomPerBeams"] == null)
            {
                string type = color["type"]?.Value<string>();
                color["UsedRandomPerBeams"] = string.Equals(type, "RandomPerBeam", StringComparison.OrdinalIgnoreCase);
            }

            color.Remove("usedRandomPerBeams");
        }

        /// <summary>
        /// Unlike the typed version, which tests for values of 0 or below, this one is based on
        /// presence: min and max are filled from start and end only when their keys are missing, so
        /// an explicit min of 0 is kept.
        /// </summary>
        private static void NormalizeGroupIntensity(JToken token)
        {
            if (!(token is JObject intensity))
            {
                return;
            }

            if (intensity["min"] == null && intensity["start"] != null)
            {
                intensity["min"] = intensity["start"].DeepClone();
            }
            if (intensity["max"] == null && intensity["end"] != null)
            {
                intensity["max"] = intensity["end"].DeepClone();
            }
        }

        /// <summary>
        /// The same presence rule in the light direction: start and end are copied from min and max
        /// only when they are absent.
        /// </summary>
        private static void NormalizeLightIntensity(JToken token)
        {
            if (!(token is JObject intensity))
            {
                return;
            }

            if (intensity["start"] == null && intensity["min"] != null)
            {
                intensity["start"] = intensity["min"].DeepClone();
            }
            if (intensity["end"] == null && intensity["max"] != null)
            {
                intensity["end"] = intensity["max"].DeepClone();
            }
        }

        /// <summary>
        /// Records which bounds were written in the JSON. A start written as JSON null is a JValue
        /// rather than a C# null, so it still sets hasStart.
        /// </summary>
        private static void NormalizeEffectStartEnd(JToken token)
        {
            if (!(token is JObject effect))
            {
                return;
            }

            if (effect["start"] != null)
            {
                effect["hasStart"] = true;
            }
            if (effect["end"] != null)
            {
                effect["hasEnd"] = true;
            }
        }

        /// <summary>
        /// Copies an effect object into an empty slot as a deep clone, so later edits to one key do
        /// not reach the other. Non-object sources are ignored, and an existing destination, even
        /// one holding JSON null, is never overwritten; this is what turns the call order in
        /// NormalizeDirectTargetEffects into a precedence list.
        /// </summary>
        private static void MoveObjectFieldIfMissing(JObject target, string sourceName, string destinationName)
        {
            if (target[destinationName] != null)
            {
                return;
            }

            JToken source = target[sourceName];
            if (source == null || source.Type != JTokenType.Object)
            {
                return;
            }

            target[destinationName] = source.DeepClone();
        }

        /// <summary>
        /// Only a real JSON string counts, so a numeric lightId does not switch an owner onto the
        /// light path here.
        /// </summary>
        private static bool HasNonEmptyString(JToken token)
        {
            return token != null && token.Type == JTokenType.String && !string.IsNullOrWhiteSpace(token.Value<string>());
        }

        /// <summary>
        /// A string intensity moves to shaderIntensity unchanged. A number moves to
        /// shaderIntensityValue with hasShaderIntensityValue set, which makes TryBuildShaderCueCore
        /// use it as a fixed value. An object stays in place as a range. Example: intensity 0.5
        /// gives shaderIntensityValue 0.5 and removes the intensity key.
        /// </summary>
        private static void NormalizeShaderIntensityField(JObject target)
        {
            JToken intensity = target["intensity"];
            if (intensity == null)
            {
                return;
            }

            if (intensity.Type == JTokenType.String)
            {
                MoveStringField(target, "intensity", "shaderIntensity");
                return;
            }

            if (intensity.Type == JTokenType.Float || intensity.Type == JTokenType.Integer)
            {
                // Value<float> also converts integer tokens, so 1 and 1.0 give the same result.
                target["shaderIntensityValue"] = intensity.Value<float>();
                target["hasShaderIntensityValue"] = true;
                target.Remove("intensity");
            }
        }

        /// <summary>
        /// Moves a string value to another key and deletes the source key. Any non-string value,
        /// including an object, stays where it is, and an existing destination is overwritten.
        /// </summary>
        private static void MoveStringField(JObject target, string sourceName, string destinationName)
        {
            JToken source = target[sourceName];
            if (source == null || source.Type != JTokenType.String)
            {
                return;
            }

            target[destinationName] = source.Value<string>();
            target.Remove(sourceName);
        }

        /// <summary>
        /// Token version of the usePatternLight switch. A value that is not a JSON boolean, such as
        /// the string "true", is not acted on here.
        /// </summary>
        private static void NormalizeUsePatternLight(JObject target)
        {
            JToken usePatternLight = target["usePatternLight"];
            if (usePatternLight == null || usePatternLight.Type != JTokenType.Boolean)
            {
                return;
            }

            if (!usePatternLight.Value<bool>())
            {
                target.Remove("pattern");
                return;
            }

            if (target["pattern"] == null)
            {
                // The same default cone as CreateDefaultPattern, built as tokens so that ToObject
                // binds it.
                target["pattern"] = new JObject
                {
                    ["type"] = "Cone",
                    ["angleA"] = 0f,
                    ["angleB"] = 45f,
                    ["angleC"] = 0f
                };
            }
        }

        /// <summary>
        /// 32-bit FNV-1a over UTF-16 code units instead of bytes, so the values match byte-wise
        /// FNV-1a only for ASCII text. Null and empty strings both return 0.
        /// </summary>
        public static int Fnv1a(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0;
            }

            unchecked
            {
                // The FNV-1a 32-bit offset basis. The multiplier below is the matching FNV prime,
                // and its overflow wraps inside unchecked.
                uint hash = 2166136261;
                for (int i = 0; i < text.Length; i++)
                {
                    hash ^= text[i];
                    hash *= 16777619;
                }

                // The cast keeps the bits unchanged, so hashes above int.MaxValue come out
                // negative.
                return (int)hash;
            }
        }

        /// <summary>
        /// Builds one beam cue from a cue and an optional target. Each effect is resolved
        /// target-first, then cue, and split into a group effect or a light effect according to
        /// whether a lightId is in effect. Both are converted and kept separately, and they are
        /// also merged into the combined colorA, colorB, min and max intensity and randomSeed
        /// fields.
        /// </summary>
        private static StageLightCueElement BuildCue(StageLightTimelineCueJson cue, StageLightTimelineTargetJson target, int cueIndex)
        {
            StageLightTimelineMotionJson groupMotion = ResolveGroupMotion(cue, target);
            StageLightTimelineLightMotionJson lightMotion = ResolveLightMotion(cue, target);
            // The motion field is the group motion. Its type is read twice, once as a motion
            // effect and once as a possible pattern effect.
            StageLightTimelineMotionJson motion = groupMotion;
            StageLightTimelinePatternJson pattern = target?.pattern ?? cue.pattern;
            StageLightTimelineShapeJson shape = target?.shape ?? cue.shape;
            StageLightTimelineColorJson groupColorJson = ResolveGroupColor(cue, target);
            StageLightTimelineColorJson lightColorJson = ResolveLightColor(cue, target);
            StageLightTimelineIntensityJson groupIntensityJson = ResolveGroupIntensity(cue, target);
            StageLightTimelineIntensityJson lightIntensityJson = ResolveLightIntensity(cue, target);

            StageLightMotionEffect groupMotionEffect = ToMotionEffect(motion?.type);
            // A light motion carries no type, so any light motion at all becomes Rotate.
            StageLightMotionEffect lightMotionEffect = lightMotion != null
                ? StageLightMotionEffect.Rotate
                : StageLightMotionEffect.None;
            StageLightPatternEffect lightPatternEffect = ToPatternEffect(pattern?.type);
            StageLightPatternEffect motionPatternEffect = ToPatternEffect(motion?.type);
            // The pattern's own type wins. Only when it is missing or unknown can the motion type
            // name a pattern; for example, a group motion of type "fan" with no pattern gives a
            // Fan pattern effect.
            if (lightPatternEffect == StageLightPatternEffect.None)
            {
                lightPatternEffect = motionPatternEffect;
            }
            StageLightBeamShape targetShape = ToBeamShape(shape?.type);
            // Light colors fall back to the resolved group colors, and group colors fall back to
            // these constants, so a cue with no color at all ends with colorA (1,1,1,1) and colorB
            // (0,1,1,1).
            float4 fallbackA = new float4(1f, 1f, 1f, 1f);
            float4 fallbackB = new float4(0f, 1f, 1f, 1f);
            float4 groupColorA = ToColor(ResolveColorStart(groupColorJson), groupColorJson, fallbackA);
            // Palette index 1 lets the end color come from the second palette entry when neither
            // end nor colorB is given; the start color uses the first entry.
            float4 groupColorB = ToColor(ResolveColorEnd(groupColorJson), groupColorJson, fallbackB, 1);
            float4 lightColorA = ToColor(ResolveColorStart(lightColorJson), lightColorJson, groupColorA, 0);
            float4 lightColorB = ToColor(ResolveColorEnd(lightColorJson), lightColorJson, groupColorB, 1);
            // A seed of 0, whether absent or explicit, is replaced by a fixed non-zero constant,
            // so cues without a seed all share that same value.
            uint groupRandomSeed = NormalizeRandomSeed(groupColorJson?.randomSeed ?? 0);
            uint lightRandomSeed = NormalizeRandomSeed(lightColorJson?.randomSeed ?? 0);
            // The defaults 0.1 and 1 apply only when there is no group intensity object. Both the
            // light start and the light end default to the group minimum.
            float groupMinIntensity = ResolveGroupMinIntensity(groupIntensityJson, 0.1f);
            float groupMaxIntensity = ResolveGroupMaxIntensity(groupIntensityJson, 1f);
            float lightIntensityStart = ResolveLightIntensityStart(lightIntensityJson, groupMinIntensity);
            float lightIntensityEnd = ResolveLightIntensityEnd(lightIntensityJson, groupMinIntensity);
            StageLightColorEffect groupColorEffect = ToGroupColorEffect(groupColorJson?.type);
            StageLightColorEffect lightColorEffect = ResolveLightColorEffect(lightColorJson);
            StageLightIntensityEffect groupIntensityEffect = ToGroupIntensityEffect(groupIntensityJson?.type);
            StageLightIntensityEffect lightIntensityEffect = lightIntensityJson != null
                ? StageLightIntensityEffect.Lerp
                : StageLightIntensityEffect.None;
            // When the group has a color effect, its colors and seed become the combined ones;
            // otherwise the light ones are used, and those themselves default to the group colors.
            float4 combinedColorA = groupColorEffect != StageLightColorEffect.None ? groupColorA : lightColorA;
            float4 combinedColorB = groupColorEffect != StageLightColorEffect.None ? groupColorB : lightColorB;
            bool useGroupIntensity = groupIntensityEffect != StageLightIntensityEffect.None;
            bool useLightIntensity = lightIntensityEffect != StageLightIntensityEffect.None;
            // The combined range takes the active side's values. Example: a waveIntensity group
            // with min 0.2 and max 0.9 gives 0.2..0.9. With no intensity at all, neither side is
            // active, so the light values are used; these both default to the group minimum of
            // 0.1, giving 0.1..0.1.
            float combinedMinIntensity = useGroupIntensity && useLightIntensity
                ? groupMinIntensity * lightIntensityStart
                : useGroupIntensity
                    ? groupMinIntensity
                    : lightIntensityStart;
            float combinedMaxIntensity = useGroupIntensity && useLightIntensity
                ? groupMaxIntensity * lightIntensityEnd
                : useGroupIntensity
                    ? groupMaxIntensity
                    : lightIntensityEnd;
            uint combinedRandomSeed = groupColorEffect != StageLightColorEffect.None ? groupRandomSeed : lightRandomSeed;
            // Each id falls back from target to cue on its own, so a target that has only a
            // lightId still inherits the cue's layerId and groupId.
            string targetLayerId = FirstNonEmpty(target != null ? target.layerId : null, cue.layerId);
            string targetGroupId = FirstNonEmpty(target != null ? target.groupId : null, cue.groupId);
            string targetLightId = FirstNonEmpty(target != null ? target.lightId : null, cue.lightId);

            // A non-positive priority means unset, so the cue index is used instead and the result
            // is clamped to ushort. A non-positive duration becomes 1 s, and any duration stays at
            // least 0.01 s, while a negative start becomes 0. The angles use the light motion when
            // present, else the group motion, else (-25,0,0) and (25,0,0); motionRadius defaults
            // to 1.
            return new StageLightCueElement
            {
                enabled = 1,
                loop = cue.loop ? (byte)1 : (byte)0,
                priority = (ushort)math.clamp(cue.priority <= 0 ? cueIndex : cue.priority, 0, ushort.MaxValue),
                targetLayerId = ToFixed64(targetLayerId),
                targetGroupId = ToFixed64(targetGroupId),
                targetLightId = ToFixed64(targetLightId),
                targetLayerIdHash = ToIdHash(targetLayerId),
                targetGroupIdHash = ToIdHash(targetGroupId),
                targetLightIdHash = ToIdHash(targetLightId),
                startTimeSec = math.max(0f, cue.startTime),
                durationSec = math.max(0.01f, cue.duration <= 0f ? 1f : cue.duration),
                timeOffsetSec = cue.timeOffset,
                groupMotionEffect = groupMotionEffect,
                lightMotionEffect = lightMotionEffect,
                motionUsesAbsoluteWorldRotation = groupMotionEffect != StageLightMotionEffect.None || lightMotionEffect != StageLightMotionEffect.None ? (byte)1 : (byte)0,
                lightPatternEffect = lightPatternEffect,
                targetShape = targetShape,
                groupColorEffect = groupColorEffect,
                lightColorEffect = lightColorEffect,
                groupIntensityEffect = groupIntensityEffect,
                lightIntensityEffect = lightIntensityEffect,
                angleA = lightMotion != null
                    ? ResolveLightMotionStart(lightMotion, new float3(-25f, 0f, 0f))
                    : ResolveMotionStart(groupMotion, new float3(-25f, 0f, 0f)),
                angleB = lightMotion != null
                    ? ResolveLightMotionEnd(lightMotion, new float3(25f, 0f, 0f))
                    : ResolveMotionEnd(groupMotion, new float3(25f, 0f, 0f)),
                groupAngleA = ResolveMotionStart(groupMotion, new float3(-25f, 0f, 0f)),
                groupAngleB = ResolveMotionEnd(groupMotion, new float3(25f, 0f, 0f)),
                lightAngleA = ResolveLightMotionStart(lightMotion, new float3(-25f, 0f, 0f)),
                lightAngleB = ResolveLightMotionEnd(lightMotion, new float3(25f, 0f, 0f)),
                patternAngleA = ResolvePatternAngleA(pattern),
                patternAngleB = ResolvePatternAngleB(pattern),
                patternAngleC = pattern != null ? pattern.angleC : 0f,
                motionRadius = groupMotion != null ? math.max(0f, groupMotion.radius) : 1f,
                groupMotionRadius = groupMotion != null ? math.max(0f, groupMotion.radius) : 1f,
                lightMotionRadius = 0f,
                patternRadius = pattern != null ? math.max(0f, pattern.radius) : 0f,
                groupColorA = groupColorA,
                groupColorB = groupColorB,
                lightColorA = lightColorA,
                lightColorB = lightColorB,
                groupMinIntensity = groupMinIntensity,
                groupMaxIntensity = groupMaxIntensity,
                lightIntensityStart = lightIntensityStart,
                lightIntensityEnd = lightIntensityEnd,
                groupRandomSeed = groupRandomSeed,
                lightRandomSeed = lightRandomSeed,
                colorA = combinedColorA,
                colorB = combinedColorB,
                minIntensity = combinedMinIntensity,
                maxIntensity = combinedMaxIntensity,
                randomSeed = combinedRandomSeed
            };
        }

        /// <summary>
        /// Decides whether a cue without targets is a beam cue. Timing, loop and shader fields do
        /// not count, and motion is detected only through the plain motion field.
        /// </summary>
        private static bool HasBeamCuePayload(StageLightTimelineCueJson cue)
        {
            return !string.IsNullOrWhiteSpace(cue.layerId)
                || !string.IsNullOrWhiteSpace(cue.groupId)
                || !string.IsNullOrWhiteSpace(cue.lightId)
                || cue.motion != null
                || cue.pattern != null
                || cue.shape != null
                || cue.groupColor != null
                || cue.groupIntensity != null
                || cue.color != null
                || cue.lightColor != null
                || cue.intensity != null
                || cue.lightIntensity != null;
        }

        /// <summary>
        /// A non-blank key marks a shader target on the typed model. On the JObject path a
        /// materialName has already been copied into key, so it counts as well.
        /// </summary>
        private static bool IsShaderTimelineTarget(StageLightTimelineTargetJson target)
        {
            return target != null && !string.IsNullOrWhiteSpace(target.key);
        }

        /// <summary>
        /// Both TryBuildShaderCue overloads only unpack an entry from targets or from shaderTargets
        /// into the same argument list, so identical data gives identical shader cues apart from
        /// the index in the hash.
        /// </summary>
        private static bool TryBuildShaderCue(StageLightTimelineCueJson cue, StageLightTimelineTargetJson target, int cueIndex, int targetIndex, out StageLightShaderCueElement shaderCue)
        {
            return TryBuildShaderCueCore(
                cue,
                target.layerId,
                target.componentId,
                target.targetName,
                target.key,
                target.mode,
                target.speed,
                target.shaderColor,
                target.shaderIntensity,
                target.shaderIntensityValue,
                target.hasShaderIntensityValue,
                target.shader,
                target.intensity,
                cueIndex,
                targetIndex,
                out shaderCue);
        }

        private static bool TryBuildShaderCue(StageLightTimelineCueJson cue, StageLightTimelineShaderTargetJson target, int cueIndex, int targetIndex, out StageLightShaderCueElement shaderCue)
        {
            return TryBuildShaderCueCore(
                cue,
                target.layerId,
                target.componentId,
                target.targetName,
                target.key,
                target.mode,
                target.speed,
                target.shaderColor,
                target.shaderIntensity,
                target.shaderIntensityValue,
                target.hasShaderIntensityValue,
                target.shader,
                target.intensity,
                cueIndex,
                targetIndex,
                out shaderCue);
        }

        /// <summary>
        /// Builds one shader cue. Target values win over cue values for shader and intensity, and a
        /// flagged scalar intensity replaces both the range and the intensity effect. The method
        /// returns false only when the key is blank.
        /// </summary>
        private static bool TryBuildShaderCueCore(
            StageLightTimelineCueJson cue,
            string targetLayerId,
            string targetComponentId,
            string targetName,
            string targetKey,
            int mode,
            float targetSpeed,
            string shaderColor,
            string shaderIntensity,
            float shaderIntensityValue,
            bool hasShaderIntensityValue,
            StageLightTimelineShaderJson targetShader,
            StageLightTimelineIntensityJson targetIntensity,
            int cueIndex,
            int targetIndex,
            out StageLightShaderCueElement shaderCue)
        {
            shaderCue = default;
            // FirstNonEmpty with a single argument turns a null or blank value into string.Empty
            // without trimming it.
            string key = FirstNonEmpty(targetKey);
            if (string.IsNullOrWhiteSpace(key))
            {
                return false;
            }

            StageLightTimelineShaderJson shader = targetShader ?? cue.shader;
            StageLightTimelineIntensityJson intensity = targetIntensity ?? cue.intensity;
            bool useScalarShaderIntensity = hasShaderIntensityValue;
            StageLightShaderEffect shaderEffect = ToShaderEffect(shader?.type);
            // An unknown or missing shader type is treated as RandomMode, so no built cue has None
            // here, and triggerOnEnter below is always 1.
            if (shaderEffect == StageLightShaderEffect.None)
            {
                shaderEffect = StageLightShaderEffect.RandomMode;
            }

            // A scalar intensity is a fixed value, so no intensity effect is applied to it.
            StageLightIntensityEffect intensityEffect = useScalarShaderIntensity
                ? StageLightIntensityEffect.None :
                ToShaderIntensityEffect(intensity?.type);

            float scalarShaderIntensity = useScalarShaderIntensity ? math.max(0f, shaderIntensityValue) : 0f;
            // A scalar gives min and max both equal to the value, clamped to 0 or more. A range
            // uses a min of 0 or more and a max of 1 when it is non-positive, never below min.
            // With no intensity the range is 0..1. Example: {min:0.4,max:0} gives 0.4..1, and
            // {min:2,max:1} gives 2..2.
            float minIntensity = useScalarShaderIntensity
                ? scalarShaderIntensity
                : intensity != null ? math.max(0f, intensity.min) : 0f;
            float maxIntensity = useScalarShaderIntensity
                ? scalarShaderIntensity
                : intensity != null
                    ? math.max(minIntensity, intensity.max <= 0f ? 1f : intensity.max)
                    : 1f;
            // The target's speed is used unless it lies within 0.0001 of zero; then the shader's
            // speed is tried, then 1. A negative speed is kept as given.
            float speed = math.abs(targetSpeed) > 0.0001f
                ? targetSpeed
                : shader != null && math.abs(shader.speed) > 0.0001f
                        ? shader.speed
                        : 1f;
            // Off forces the speed to 0 whatever value was resolved above.
            if (shaderEffect == StageLightShaderEffect.Off)
            {
                speed = 0f;
            }
            string resolvedLayerId = FirstNonEmpty(targetLayerId);
            string resolvedComponentId = FirstNonEmpty(targetComponentId);
            // A layerId that starts with cmp_ (case-insensitive, after trimming), with no
            // componentId given, is moved into componentId and the layer is cleared. Example:
            // layerId " CMP_12" becomes componentId " CMP_12" and an empty layerId; ToFixed64 and
            // ToIdHash trim the spaces later.
            if (string.IsNullOrWhiteSpace(resolvedComponentId) && IsComponentId(resolvedLayerId))
            {
                resolvedComponentId = resolvedLayerId;
                resolvedLayerId = string.Empty;
            }
            string resolvedTargetName = FirstNonEmpty(targetName);
            // The hash uses the resolved ids after that move, so a component id written in either
            // field hashes the same way.
            int cueHash = ComputeShaderCueHash(cue, resolvedLayerId, resolvedComponentId, resolvedTargetName, cueIndex, targetIndex, key);
            // A scalar intensity is also stored as invariant-culture text, replacing any
            // shaderIntensity string; for example 0.5 becomes "0.5".
            string resolvedIntensity = useScalarShaderIntensity
                ? scalarShaderIntensity.ToString(CultureInfo.InvariantCulture)
                : shaderIntensity;

            // applyIntensity is set by a scalar, or by an intensity object from the target or the
            // cue; a shaderIntensity string alone does not set it.
            shaderCue = new StageLightShaderCueElement
            {
                enabled = 1,
                loop = cue.loop ? (byte)1 : (byte)0,
                triggerOnEnter = shaderEffect != StageLightShaderEffect.None ? (byte)1 : (byte)0,
                applyIntensity = useScalarShaderIntensity || intensity != null ? (byte)1 : (byte)0,
                priority = (ushort)math.clamp(cue.priority <= 0 ? cueIndex : cue.priority, 0, ushort.MaxValue),
                targetLayerId = ToFixed64(resolvedLayerId),
                targetComponentId = ToFixed64(resolvedComponentId),
                targetName = ToFixed64(resolvedTargetName),
                key = ToFixed64(key),
                color = ToFixed64(shaderColor),
                intensity = ToFixed64(resolvedIntensity),
                targetLayerIdHash = ToIdHash(resolvedLayerId),
                targetComponentIdHash = ToIdHash(resolvedComponentId),
                targetNameHash = ToIdHash(resolvedTargetName),
                keyHash = ToIdHash(key),
                cueHash = cueHash,
                mode = mode,
                startTimeSec = math.max(0f, cue.startTime),
                durationSec = math.max(0.01f, cue.duration <= 0f ? 1f : cue.duration),
                timeOffsetSec = cue.timeOffset,
                speed = speed,
                minIntensity = minIntensity,
                maxIntensity = maxIntensity,
                shaderEffect = shaderEffect,
                intensityEffect = intensityEffect
            };
            return true;
        }

        /// <summary>
        /// Folds the cue id, the cue and target positions, the key, the resolved ids and the timing
        /// into one int by repeated multiply-by-31 then XOR. Because cueIndex and targetIndex are
        /// included, two otherwise identical entries hash differently, and moving an entry in the
        /// JSON changes its hash.
        /// </summary>
        private static int ComputeShaderCueHash(StageLightTimelineCueJson cue, string layerId, string componentId, string targetName, int cueIndex, int targetIndex, string key)
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 ^ Fnv1a(cue.id);
                hash = hash * 31 ^ cueIndex;
                hash = hash * 31 ^ targetIndex;
                hash = hash * 31 ^ Fnv1a(key);
                hash = hash * 31 ^ Fnv1a(layerId);
                hash = hash * 31 ^ Fnv1a(componentId);
                hash = hash * 31 ^ Fnv1a(targetName);
                hash = hash * 31 ^ cue.startTime.GetHashCode();
                hash = hash * 31 ^ cue.duration.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// A component id is recognised only by its cmp_ prefix.
        /// </summary>
        private static bool IsComponentId(string value)
        {
            return !string.IsNullOrWhiteSpace(value)
                && value.Trim().StartsWith("cmp_", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A group motion exists only when no lightId is in effect. Precedence: target.groupMotion,
        /// then target.motion, then cue.groupMotion, then cue.motion. A target without a lightId
        /// still inherits cue-level motion, even when the cue itself has a lightId.
        /// </summary>
        private static StageLightTimelineMotionJson ResolveGroupMotion(StageLightTimelineCueJson cue, StageLightTimelineTargetJson target)
        {
            if (HasDirectLightId(cue, target))
            {
                return null;
            }

            if (target != null)
            {
                if (target.groupMotion != null)
                {
                    return target.groupMotion;
                }

                if (target.motion != null && !HasDirectLightId(target))
                {
                    return target.motion;
                }
            }

            if (cue.groupMotion != null)
            {
                return cue.groupMotion;
            }

            return cue.motion;
        }

        /// <summary>
        /// A light motion exists only when a lightId is in effect, taken from the target, or from
        /// the cue when there is no target. Precedence: target.lightMotion, then target.motion
        /// converted, then cue.lightMotion. The plain cue.motion reaches it only through the
        /// normalization that copied it into cue.lightMotion.
        /// </summary>
        private static StageLightTimelineLightMotionJson ResolveLightMotion(StageLightTimelineCueJson cue, StageLightTimelineTargetJson target)
        {
            if (!HasDirectLightId(cue, target))
            {
                return null;
            }

            if (target != null)
            {
                if (target.lightMotion != null)
                {
                    return target.lightMotion;
                }

                if (target.motion != null && HasDirectLightId(cue, target))
                {
                    return ToLightMotion(target.motion);
                }
            }

            return cue.lightMotion;
        }

        private static StageLightTimelineLightMotionJson ToLightMotion(StageLightTimelineMotionJson motion)
        {
            if (motion == null)
            {
                return null;
            }

            return new StageLightTimelineLightMotionJson
            {
                start = motion.start,
                end = motion.end,
                angleA = motion.angleA,
                angleB = motion.angleB
            };
        }

        /// <summary>
        /// Same precedence as ResolveGroupMotion, for colors: target.groupColor, then target.color,
        /// then cue.groupColor, then cue.color. The result is null whenever a lightId is in effect.
        /// </summary>
        private static StageLightTimelineColorJson ResolveGroupColor(StageLightTimelineCueJson cue, StageLightTimelineTargetJson target)
        {
            if (HasDirectLightId(cue, target))
            {
                return null;
            }

            if (target != null)
            {
                if (target.groupColor != null)
                {
                    return target.groupColor;
                }

                if (target.color != null && !HasDirectLightId(target))
                {
                    return target.color;
                }
            }

            if (cue.groupColor != null)
            {
                return cue.groupColor;
            }

            return cue.color;
        }

        /// <summary>
        /// Light color precedence: target.lightColor, then target.color, then cue.lightColor. A
        /// plain cue.color reaches here only through normalization.
        /// </summary>
        private static StageLightTimelineColorJson ResolveLightColor(StageLightTimelineCueJson cue, StageLightTimelineTargetJson target)
        {
            if (!HasDirectLightId(cue, target))
            {
                return null;
            }

            if (target != null)
            {
                if (target.lightColor != null)
                {
                    return target.lightColor;
                }

                if (target.color != null && HasDirectLightId(cue, target))
                {
                    return target.color;
                }
            }

            return cue.lightColor;
        }

        /// <summary>
        /// Group intensity follows the same precedence and the same lightId rule as the group
        /// color.
        /// </summary>
        private static StageLightTimelineIntensityJson ResolveGroupIntensity(StageLightTimelineCueJson cue, StageLightTimelineTargetJson target)
        {
            if (HasDirectLightId(cue, target))
            {
                return null;
            }

            if (target != null)
            {
                if (target.groupIntensity != null)
                {
                    return target.groupIntensity;
                }

                if (target.intensity != null && !HasDirectLightId(target))
                {
                    return target.intensity;
                }
            }

            if (cue.groupIntensity != null)
            {
                return cue.groupIntensity;
            }

            return cue.intensity;
        }

        /// <summary>
        /// Light intensity follows the same precedence as the light color.
        /// </summary>
        private static StageLightTimelineIntensityJson ResolveLightIntensity(StageLightTimelineCueJson cue, StageLightTimelineTargetJson target)
        {
            if (!HasDirectLightId(cue, target))
            {
                return null;
            }

            if (target != null)
            {
                if (target.lightIntensity != null)
                {
                    return target.lightIntensity;
                }

                if (target.intensity != null && HasDirectLightId(cue, target))
                {
                    return target.intensity;
                }
            }

            return cue.lightIntensity;
        }

        /// <summary>
        /// The minimum is clamped to 0 or more. The fallback applies only when there is no
        /// intensity object, not when min is 0.
        /// </summary>
        private static float ResolveGroupMinIntensity(StageLightTimelineIntensityJson intensity, float fallback)
        {
            return intensity != null ? math.max(0f, intensity.min) : fallback;
        }

        /// <summary>
        /// The maximum is never below the resolved minimum; for example {min:0.6,max:0.2} gives
        /// 0.6.
        /// </summary>
        private static float ResolveGroupMaxIntensity(StageLightTimelineIntensityJson intensity, float fallback)
        {
            if (intensity == null)
            {
                return fallback;
            }

            return math.max(ResolveGroupMinIntensity(intensity, fallback), intensity.max);
        }

        /// <summary>
        /// Start and end are each clamped to 0 or more on their own, and end is not forced above
        /// start.
        /// </summary>
        private static float ResolveLightIntensityStart(StageLightTimelineIntensityJson intensity, float fallback)
        {
            return intensity != null ? math.max(0f, intensity.start) : fallback;
        }

        private static float ResolveLightIntensityEnd(StageLightTimelineIntensityJson intensity, float fallback)
        {
            return intensity != null ? math.max(0f, intensity.end) : fallback;
        }

        private static bool HasDirectLightId(StageLightTimelineTargetJson target)
        {
            return target != null && !string.IsNullOrWhiteSpace(target.lightId);
        }

        /// <summary>
        /// The cue's lightId counts only for a cue without a target; once a target exists, only the
        /// target's lightId decides.
        /// </summary>
        private static bool HasDirectLightId(StageLightTimelineCueJson cue, StageLightTimelineTargetJson target)
        {
            return HasDirectLightId(target) || (target == null && cue != null && !string.IsNullOrWhiteSpace(cue.lightId));
        }

        /// <summary>
        /// start takes precedence over angleA. For a null motion the ?. operator yields null, so
        /// the caller's fallback vector applies.
        /// </summary>
        private static StageLightTimelineVector3Json ResolveMotionStartJson(StageLightTimelineMotionJson motion)
        {
            return motion == null || motion.start == null ? motion?.angleA : motion.start;
        }

        private static StageLightTimelineVector3Json ResolveMotionEndJson(StageLightTimelineMotionJson motion)
        {
            return motion == null || motion.end == null ? motion?.angleB : motion.end;
        }

        private static float3 ResolveMotionStart(StageLightTimelineMotionJson motion, float3 fallback)
        {
            return ToFloat3(ResolveMotionStartJson(motion), fallback);
        }

        private static float3 ResolveMotionEnd(StageLightTimelineMotionJson motion, float3 fallback)
        {
            return ToFloat3(ResolveMotionEndJson(motion), fallback);
        }

        private static StageLightTimelineVector3Json ResolveLightMotionStartJson(StageLightTimelineLightMotionJson motion)
        {
            return motion == null || motion.start == null ? motion?.angleA : motion.start;
        }

        private static StageLightTimelineVector3Json ResolveLightMotionEndJson(StageLightTimelineLightMotionJson motion)
        {
            return motion == null || motion.end == null ? motion?.angleB : motion.end;
        }

        private static float3 ResolveLightMotionStart(StageLightTimelineLightMotionJson motion, float3 fallback)
        {
            return ToFloat3(ResolveLightMotionStartJson(motion), fallback);
        }

        private static float3 ResolveLightMotionEnd(StageLightTimelineLightMotionJson motion, float3 fallback)
        {
            return ToFloat3(ResolveLightMotionEndJson(motion), fallback);
        }

        /// <summary>
        /// A non-blank start wins over colorA; a blank start falls back to colorA, which may itself
        /// be null, and then ToColor tries the palette.
        /// </summary>
        private static string ResolveColorStart(StageLightTimelineColorJson color)
        {
            if (color == null)
            {
                return null;
            }

            return string.IsNullOrWhiteSpace(color.start) ? color.colorA : color.start;
        }

        private static string ResolveColorEnd(StageLightTimelineColorJson color)
        {
            if (color == null)
            {
                return null;
            }

            return string.IsNullOrWhiteSpace(color.end) ? color.colorB : color.end;
        }

        private static float ResolveIntensityStart(StageLightTimelineIntensityJson intensity, float fallback)
        {
            if (intensity == null)
            {
                return fallback;
            }

            return math.max(0f, intensity.hasStart ? intensity.start : intensity.min);
        }

        private static float ResolveIntensityEnd(StageLightTimelineIntensityJson intensity, float fallback)
        {
            if (intensity == null)
            {
                return fallback;
            }

            return intensity.hasEnd ? intensity.end : intensity.max;
        }

        /// <summary>
        /// If either angleA or angleB is positive, both are used as given, clamped at 0. Otherwise
        /// angleA is 0. Example: {angleA:10} gives A 10 and B 0.
        /// </summary>
        private static float ResolvePatternAngleA(StageLightTimelinePatternJson pattern)
        {
            if (pattern == null)
            {
                return 0f;
            }

            return pattern.angleA > 0f || pattern.angleB > 0f
                ? math.max(0f, pattern.angleA)
                : 0f;
        }

        /// <summary>
        /// Without a positive angleA or angleB, B comes from spreadDeg when that is positive, else
        /// 45; for example {spreadDeg:30} gives 0..30.
        /// </summary>
        private static float ResolvePatternAngleB(StageLightTimelinePatternJson pattern)
        {
            if (pattern == null)
            {
                return 45f;
            }

            if (pattern.angleA > 0f || pattern.angleB > 0f)
            {
                return math.max(0f, pattern.angleB);
            }

            return pattern.spreadDeg > 0f ? math.max(0f, pattern.spreadDeg) : 45f;
        }

        /// <summary>
        /// 0 stands for no seed and is swapped for a fixed non-zero constant; any other seed passes
        /// through unchanged.
        /// </summary>
        private static uint NormalizeRandomSeed(uint seed)
        {
            return seed != 0 ? seed : 2654435769u;
        }

        /// <summary>
        /// Ascending order, so a lower priority number sorts first, and ties are broken by the
        /// earlier start time.
        /// </summary>
        private static int CompareCuePriorityThenStart(StageLightCueElement a, StageLightCueElement b)
        {
            int priority = a.priority.CompareTo(b.priority);
            return priority != 0 ? priority : a.startTimeSec.CompareTo(b.startTimeSec);
        }

        private static int CompareShaderCuePriorityThenStart(StageLightShaderCueElement a, StageLightShaderCueElement b)
        {
            int priority = a.priority.CompareTo(b.priority);
            return priority != 0 ? priority : a.startTimeSec.CompareTo(b.startTimeSec);
        }

        /// <summary>
        /// Names are matched after Normalize, so "Circle_Rotate", "circle-rotate" and
        /// "CircleRotate" all give CircleRotate.
        /// </summary>
        private static StageLightMotionEffect ToMotionEffect(string value)
        {
            switch (Normalize(value))
            {
                case "wave": return StageLightMotionEffect.Wave;
                case "rotate": return StageLightMotionEffect.Rotate;
                case "circlerotate": return StageLightMotionEffect.CircleRotate;
                case "pingpong": return StageLightMotionEffect.PingPong;
                default: return StageLightMotionEffect.None;
            }
        }

        /// <summary>
        /// Several spellings map to each pattern. Anything else, including motion types such as
        /// "wave", gives None.
        /// </summary>
        private static StageLightPatternEffect ToPatternEffect(string value)
        {
            switch (Normalize(value))
            {
                case "cone":
                case "lasercone":
                case "lasecone":
                    return StageLightPatternEffect.Cone;
                case "fan":
                case "laserfan":
                case "lasefan":
                    return StageLightPatternEffect.Fan;
                default: return StageLightPatternEffect.None;
            }
        }

        /// <summary>
        /// Shapes may also be given as the digits 1 to 3. Unknown values give Unknown rather than
        /// Normal.
        /// </summary>
        private static StageLightBeamShape ToBeamShape(string value)
        {
            switch (Normalize(value))
            {
                case "normal":
                case "1":
                    return StageLightBeamShape.Normal;
                case "laserray":
                case "ray":
                case "2":
                    return StageLightBeamShape.LaserRay;
                case "laserscanner":
                case "scanner":
                case "3":
                    return StageLightBeamShape.LaserScanner;
                default: return StageLightBeamShape.Unknown;
            }
        }

        /// <summary>
        /// Only these three group color types are recognised. Any other type gives None, which lets
        /// the light color drive the combined colors in BuildCue.
        /// </summary>
        private static StageLightColorEffect ToGroupColorEffect(string value)
        {
            switch (Normalize(value))
            {
                case "staticcolor": return StageLightColorEffect.StaticColor;
                case "randomperlight": return StageLightColorEffect.RandomPerLight;
                case "pingpongcolor": return StageLightColorEffect.PingPongColor;
                default: return StageLightColorEffect.None;
            }
        }

        /// <summary>
        /// The effect depends only on the flag, not on the type string, so any light color object
        /// gives at least Lerp.
        /// </summary>
        private static StageLightColorEffect ResolveLightColorEffect(StageLightTimelineColorJson lightColor)
        {
            if (lightColor == null)
            {
                return StageLightColorEffect.None;
            }

            return lightColor.UsedRandomPerBeams ? StageLightColorEffect.RandomPerBeam : StageLightColorEffect.Lerp;
        }

        private static StageLightIntensityEffect ToGroupIntensityEffect(string value)
        {
            switch (Normalize(value))
            {
                case "spectrumbased": return StageLightIntensityEffect.SpectrumBased;
                case "pingpongintensity": return StageLightIntensityEffect.PingPongIntensity;
                case "alternating":
                case "alternatingbeams":
                    return StageLightIntensityEffect.Alternating;
                case "waveintensity": return StageLightIntensityEffect.WaveIntensity;
                default: return StageLightIntensityEffect.None;
            }
        }

        /// <summary>
        /// Accepts every name the group mapping does, plus lerp and lerpintensity.
        /// </summary>
        private static StageLightIntensityEffect ToShaderIntensityEffect(string value)
        {
            switch (Normalize(value))
            {
                case "spectrumbased": return StageLightIntensityEffect.SpectrumBased;
                case "pingpongintensity": return StageLightIntensityEffect.PingPongIntensity;
                case "alternating":
                case "alternatingbeams":
                    return StageLightIntensityEffect.Alternating;
                case "waveintensity": return StageLightIntensityEffect.WaveIntensity;
                case "lerp":
                case "lerpintensity":
                    return StageLightIntensityEffect.Lerp;
                default: return StageLightIntensityEffect.None;
            }
        }

        /// <summary>
        /// "on" and the other aliases all select RandomMode, and only "off" selects Off. Unknown
        /// values give None, which TryBuildShaderCueCore turns into RandomMode.
        /// </summary>
        private static StageLightShaderEffect ToShaderEffect(string value)
        {
            switch (Normalize(value))
            {
                case "random":
                case "randommode":
                case "trigger":
                case "effect":
                case "on":
                    return StageLightShaderEffect.RandomMode;
                case "off":
                    return StageLightShaderEffect.Off;
                default: return StageLightShaderEffect.None;
            }
        }

        /// <summary>
        /// Picks value, else the palette entry at paletteIndex, else fallback; a string that
        /// ColorUtility cannot parse also gives the fallback. Parsed colors go through
        /// Color.linear, with alpha kept. Example: "#FF0000" gives (1,0,0,1), and named colors such
        /// as "red" parse as well.
        /// </summary>
        private static float4 ToColor(string value, StageLightTimelineColorJson colorJson, float4 fallback, int paletteIndex = 0)
        {
            string source = value;
            // A whitespace-only value counts as missing, so the palette is tried.
            if (string.IsNullOrWhiteSpace(source) && colorJson != null && colorJson.palette != null && colorJson.palette.Count > paletteIndex)
            {
                source = colorJson.palette[paletteIndex];
            }

            if (string.IsNullOrWhiteSpace(source))
            {
                return fallback;
            }

            if (ColorUtility.TryParseHtmlString(source, out Color color))
            {
                Color linear = color.linear;
                return new float4(linear.r, linear.g, linear.b, linear.a);
            }

            return fallback;
        }

        /// <summary>
        /// A missing vector takes the whole fallback, and a present vector is never mixed with it.
        /// </summary>
        private static float3 ToFloat3(StageLightTimelineVector3Json value, float3 fallback)
        {
            return value != null
                ? new float3(value.x, value.y, value.z)
                : fallback;
        }

        /// <summary>
        /// A blank value gives the default, empty string. Otherwise the text is trimmed, cut to 60
        /// chars, then shortened one char at a time until its UTF-8 form fits. Long ids that share
        /// a prefix can become equal here, while ToIdHash still hashes the full trimmed string.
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

            while (Encoding.UTF8.GetByteCount(trimmed) > FixedString64Bytes.UTF8MaxLengthInBytes)
            {
                int cut = trimmed.Length - 1;
                // If the last char is the low half of a surrogate pair, both halves are cut
                // together, so no lone high surrogate is left at the end.
                if (cut > 0 && char.IsLowSurrogate(trimmed[cut]))
                {
                    cut--;
                }

                trimmed = trimmed.Substring(0, cut);
            }

            return new FixedString64Bytes(trimmed);
        }

        /// <summary>
        /// Blank ids hash to 0, the same as Fnv1a of an empty string, and surrounding whitespace is
        /// ignored, so " a " and "a" match.
        /// </summary>
        private static int ToIdHash(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? 0 : Fnv1a(value.Trim());
        }

        /// <summary>
        /// Returns the first non-blank argument untrimmed, or string.Empty, never null.
        /// </summary>
        private static string FirstNonEmpty(params string[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                if (!string.IsNullOrWhiteSpace(values[i]))
                {
                    return values[i];
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Canonical form for type names: trimmed, with underscores, hyphens and spaces removed,
        /// and lowercased with the invariant culture. A null or blank value gives empty, which
        /// every mapping sends to its default case.
        /// </summary>
        private static string Normalize(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            string normalized = value.Trim().Replace("_", string.Empty).Replace("-", string.Empty).Replace(" ", string.Empty);
            return normalized.ToLowerInvariant();
        }

        [Conditional("UNITY_EDITOR")]
        [Conditional("DEVELOPMENT_BUILD")]
        private static void WarnUnsupportedTimelineValue(string fieldName, string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }
        }
    }
}
