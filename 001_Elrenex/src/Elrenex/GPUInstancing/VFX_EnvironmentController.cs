/*
 * Drives timeline shader effects on environment materials by keeping, per normalized material
 * name, a MaterialGroup that joins the instancing data's instance groups with renderer slots
 * registered at runtime. A timeline cue finds or lazily creates the group, builds a
 * MaterialEffectCommand and passes it to the handler registered for that name, or to the standard
 * handler, which writes float and color values into the group's runtime state. ApplyToAllBlocks
 * then pushes changed or all values into property blocks and onto the material. A playback flag,
 * set by cues and cleared by StopAllTimelineShaderEffects, decides whether new groups and targets
 * start from the stop state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Elrenex.GPUInstancing
{
    /// <summary>
    /// Holds the latest shader float and color values for one material, keyed by property name,
    /// plus the names changed since the last ClearDirty. Stored values outlive ClearDirty, so a
    /// forced apply can resend all of them.
    /// </summary>
    public sealed class MaterialEffectRuntimeState
    {
        private readonly Dictionary<string, float> _floatValues = new Dictionary<string, float>(StringComparer.Ordinal);
        private readonly Dictionary<string, Color> _colorValues = new Dictionary<string, Color>(StringComparer.Ordinal);
        private readonly HashSet<string> _dirtyFloatNames = new HashSet<string>(StringComparer.Ordinal);
        private readonly HashSet<string> _dirtyColorNames = new HashSet<string>(StringComparer.Ordinal);

        public bool HasDirtyValues => _dirtyFloatNames.Count > 0 || _dirtyColorNames.Count > 0;

        /// <summary>
        /// Returns true only when the value is new or differs. The first write of a name always
        /// counts as a change, and a value within Mathf.Approximately of the stored one leaves the
        /// dirty set untouched.
        /// </summary>
        public bool SetFloat(string propertyName, float value)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
                return false;

            if (_floatValues.TryGetValue(propertyName, out var currentValue) && Mathf.Approximately(currentValue, value))
                return false;

            _floatValues[propertyName] = value;
            _dirtyFloatNames.Add(propertyName);
            return true;
        }

        public bool SetColor(string propertyName, Color value)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
                return false;

            // Equality goes through Color's == operator, so an unchanged color neither replaces
            // the stored value nor marks the name dirty.
            if (_colorValues.TryGetValue(propertyName, out var currentValue) && currentValue == value)
                return false;

            _colorValues[propertyName] = value;
            _dirtyColorNames.Add(propertyName);
            return true;
        }

        /// <summary>
        /// Without forceApply only dirty names are written; with it, every stored value is. Names
        /// the material's shader lacks are skipped. Each written value goes into the block and also
        /// directly onto the material. Dirty flags are left for the caller to clear.
        /// </summary>
        public void ApplyTo(MaterialPropertyBlock block, Material material, Dictionary<string, int> propertyIdCache, bool forceApply = false)
        {
            if (block == null || material == null)
                return;

            foreach (var pair in _floatValues)
            {
                if (!forceApply && !_dirtyFloatNames.Contains(pair.Key))
                    continue;
                if (!material.HasProperty(pair.Key))
                    continue;

                var propertyId = propertyIdCache.GetOrAdd(pair.Key, () => Shader.PropertyToID(pair.Key));
                block.SetFloat(propertyId, pair.Value);
                material.SetFloat(propertyId, pair.Value);
            }

            foreach (var pair in _colorValues)
            {
                if (!forceApply && !_dirtyColorNames.Contains(pair.Key))
                    continue;
                if (!material.HasProperty(pair.Key))
                    continue;

                var propertyId = propertyIdCache.GetOrAdd(pair.Key, () => Shader.PropertyToID(pair.Key));
                block.SetColor(propertyId, pair.Value);
                material.SetColor(propertyId, pair.Value);
            }
        }

        public void ClearDirty()
        {
            _dirtyFloatNames.Clear();
            _dirtyColorNames.Clear();
        }
    }

    public class VFX_EnvironmentController : MonoBehaviour
    {
        /// <summary>
        /// Keyed by the normalized material name, so "Kelp" and "Kelp (Instance)" share one group.
        /// </summary>
        private readonly Dictionary<string, MaterialGroup> _materialGroups = new Dictionary<string, MaterialGroup>();
        /// <summary>
        /// Keys are matched ordinally against normalized group names; materials without an entry
        /// use _defaultHandler.
        /// </summary>
        private readonly Dictionary<string, IMaterialEffectHandler> _effectHandlers = new Dictionary<string, IMaterialEffectHandler>();
        private readonly Dictionary<string, int> _propertyIdCache = new Dictionary<string, int>();
        private readonly HashSet<string> _missingMaterialWarnings = new HashSet<string>();
        private readonly HashSet<string> _missingHandlerWarnings = new HashSet<string>();
        private readonly IMaterialEffectHandler _defaultHandler = new StandardMaterialEffectHandler();
        private InstancingData _instancingData;
        /// <summary>
        /// True after any timeline cue and false after StopAllTimelineShaderEffects. While it is
        /// false, rebuilt groups and newly registered targets receive the handlers' stop values.
        /// </summary>
        private bool _timelinePlaybackGateActive;

        private void Awake()
        {
            RegisterEffectHandlers();
        }

        private void RegisterEffectHandlers()
        {
            // Clearing first lets the registration run again without Add throwing on an existing
            // key.
            _effectHandlers.Clear();
            _effectHandlers.Add("M_Octopus_optimize", new OctopusEffectHandler());
            _effectHandlers.Add("Xbrun_Stage_Floor_v2", new XburnStageFloorEffectHandler());
            _effectHandlers.Add("Octopus_Ancient_Head_MTL", new AncientHeadEffectHandler());
            _effectHandlers.Add("Stage_Light_MTL", new StageLightMTLHandler());
            _effectHandlers.Add("STONE_Throne_Light_MTL", new STONEThroneLightMTLHandler());
            _effectHandlers.Add("Screen_B_MTL", new ScreenBMTLHandler());
            _effectHandlers.Add("Octopus_Ancient_MTL", new OctopusAncientMTLHandler());
            _effectHandlers.Add("MI_BeginCelling_02", new MIBeginCelling02EffectHandler());
            _effectHandlers.Add("MI_BeginCelling_03", new MIBeginCelling03EffectHandler());
            _effectHandlers.Add("MI_Stage_LighColumn", new MIStageLighColumnEffectHandler());
            _effectHandlers.Add("MI_Kelp", new MIKelpEffectHandler());
            _effectHandlers.Add("MI_Stage_Rock", new MIStageRockEffectHandler());
        }

        /// <summary>
        /// A null argument only logs a warning and keeps the previous data and groups. Otherwise
        /// every group is rebuilt, which drops registered renderer targets and stored effect
        /// values, so RegisterRendererTargets has to be called again afterwards.
        /// </summary>
        public void SetInstancingData(InstancingData instancingData)
        {
            if (instancingData == null)
            {
                Debug.LogWarning("[VFX_EnvironmentController] InstancingData null");
                return;
            }

            _instancingData = instancingData;
            RebuildMaterialGroups();

            // The rebuilt groups hold no values yet. During playback the forced push therefore
            // mainly gives each instance group a property block; outside playback every group
            // receives its handler's stop values.
            if (_timelinePlaybackGateActive)
                InitializeAllPropertyBlocks();
            else
                StopAllTimelineShaderEffects();
        }

        private void RebuildMaterialGroups()
        {
            _materialGroups.Clear();
            if (_instancingData == null)
                return;

            // Instance groups whose materials normalize to the same name are merged into one
            // MaterialGroup, which takes its shared material from the first such group.
            foreach (var group in _instancingData.instanceGroups)
            {
                if (group?.material == null)
                    continue;

                var normalizedName = NormalizeMaterialName(group.material.name);
                if (string.IsNullOrWhiteSpace(normalizedName))
                    continue;

                if (!_materialGroups.TryGetValue(normalizedName, out var materialGroup))
                {
                    materialGroup = new MaterialGroup(normalizedName, group.material);
                    _materialGroups[normalizedName] = materialGroup;
                }

                materialGroup.AddInstanceGroup(group);
            }
        }

        public void ClearRegisteredRendererTargets()
        {
            foreach (var materialGroup in _materialGroups.Values)
                materialGroup.ClearRendererTargets();
        }

        /// <summary>
        /// Returns how many renderer material slots were newly added. A slot already registered for
        /// the same renderer and index does not count again.
        /// </summary>
        public int RegisterRendererTargets(string materialName, IReadOnlyList<Renderer> renderers)
        {
            if (string.IsNullOrWhiteSpace(materialName) || renderers == null || renderers.Count == 0)
                return 0;

            var normalizedMaterialName = NormalizeMaterialName(materialName);
            // When the instancing data has no group for this name, the group is created from a
            // loaded material found by name, which may be null. The group then takes its shared
            // material from the first matching slot.
            if (!_materialGroups.TryGetValue(normalizedMaterialName, out var materialGroup))
            {
                materialGroup = new MaterialGroup(normalizedMaterialName, FindLoadedMaterial(normalizedMaterialName));
                _materialGroups[normalizedMaterialName] = materialGroup;
            }

            var registeredCount = 0;
            for (var rendererIndex = 0; rendererIndex < renderers.Count; rendererIndex++)
            {
                var renderer = renderers[rendererIndex];
                if (renderer == null)
                    continue;

                var sharedMaterials = renderer.sharedMaterials;
                // Only slots whose material matches by normalized name are taken. For example, a
                // renderer with materials [Rock, Kelp (Instance)] registered under "Kelp" adds
                // slot 1 only.
                for (var materialIndex = 0; materialIndex < sharedMaterials.Length; materialIndex++)
                {
                    var material = sharedMaterials[materialIndex];
                    if (material == null)
                        continue;
                    if (!MaterialNameEquals(material.name, normalizedMaterialName))
                        continue;

                    if (materialGroup.AddRendererTarget(renderer, materialIndex, material))
                        registeredCount++;
                }
            }

            // A group created above stays in the dictionary even when nothing matched, but no
            // values are pushed.
            if (registeredCount == 0)
            {
                Debug.LogWarning($"[VFX_EnvironmentController] No renderer target matched key={normalizedMaterialName}");
                return 0;
            }

            // Outside playback the new targets start from the stop state. The forced push then
            // writes every stored value, not only the dirty ones, to all of the group's blocks.
            if (!_timelinePlaybackGateActive)
                ApplyStopState(materialGroup);

            materialGroup.ApplyToAllBlocks(_propertyIdCache, true);
            return registeredCount;
        }

        public bool ApplyTimelineShaderCue(
            string materialName,
            float speed,
            float intensity,
            bool triggerEffect,
            bool applyIntensity)
        {
            // Mode -1 and no color text give a command whose mode flag (mode >= 0) and color flag
            // are both false.
            return ApplyTimelineShaderCue(materialName, -1, null, null, speed, intensity, triggerEffect, applyIntensity);
        }

        public bool ApplyTimelineShaderCue(
            string materialName,
            int mode,
            string color,
            string intensityColor,
            float speed,
            float intensity,
            bool triggerEffect,
            bool applyIntensity)
        {
            // The flag is set before the lookup, so even a cue for an unknown material makes later
            // registrations keep live values.
            _timelinePlaybackGateActive = true;

            if (!TryGetMaterialGroup(materialName, out var materialGroup))
                return false;

            // The intensity color is parsed only when the main color is absent or fails to parse;
            // a successful parse of either one sets hasColor.
            var hasColor = TryParseTimelineColor(color, out var parsedColor) || TryParseTimelineColor(intensityColor, out parsedColor);
            // Intensity is clamped to at least 0. The trigger flag is also raised by any nonzero
            // speed, so speed 0.5 with triggerEffect false still passes true.
            var command = new MaterialEffectCommand(
                mode,
                parsedColor,
                Mathf.Max(0f, intensity),
                speed,
                mode >= 0,
                hasColor,
                applyIntensity,
                triggerEffect || !Mathf.Approximately(speed, 0f));

            var handler = ResolveHandler(materialGroup.MaterialName);
            var changed = handler.Apply(materialGroup.RuntimeState, command);
            // Values left dirty by an earlier call also cause a push. This unforced push sends
            // only the dirty values.
            if (changed || materialGroup.RuntimeState.HasDirtyValues)
            {
                materialGroup.ApplyToAllBlocks(_propertyIdCache);
                return true;
            }

            return false;
        }

        public void StopAllTimelineShaderEffects()
        {
            // Every group, including ones created lazily by cues, gets its handler's stop values
            // followed by a full push of all stored values.
            _timelinePlaybackGateActive = false;

            foreach (var materialGroup in _materialGroups.Values)
            {
                ApplyStopState(materialGroup);
                materialGroup.ApplyToAllBlocks(_propertyIdCache, true);
            }
        }

        private void InitializeAllPropertyBlocks()
        {
            foreach (var materialGroup in _materialGroups.Values)
                materialGroup.ApplyToAllBlocks(_propertyIdCache, true);
        }

        /// <summary>
        /// A null group is ignored. Otherwise the group's handler writes its stop values into the
        /// runtime state, where they stay dirty until the next push.
        /// </summary>
        private bool ApplyStopState(MaterialGroup group)
        {
            if (group == null)
                return false;

            var handler = ResolveHandler(group.MaterialName);
            return handler.ApplyStop(group.RuntimeState);
        }

        /// <summary>
        /// The lookup uses the already normalized name exactly. A name with no handler logs one
        /// warning per name and then gets the standard handler, while a blank name falls back
        /// silently.
        /// </summary>
        private IMaterialEffectHandler ResolveHandler(string materialName)
        {
            if (!string.IsNullOrWhiteSpace(materialName) && _effectHandlers.TryGetValue(materialName, out var specificHandler))
                return specificHandler;

            if (!string.IsNullOrWhiteSpace(materialName))
            {
                MaybeLogOnce(
                    _missingHandlerWarnings,
                    materialName,
                    $"[VFX_EnvironmentController] Missing specific handler for key={materialName}. Falling back to StandardMaterialEffectHandler.");
            }

            return _defaultHandler;
        }

        /// <summary>
        /// On a miss the loaded materials are scanned. If one matches, a group with no instance
        /// groups or renderer targets is created for it, and cue values are stored there until
        /// targets are registered. A failed scan warns only once per name but is repeated on every
        /// later call.
        /// </summary>
        private bool TryGetMaterialGroup(string materialName, out MaterialGroup group)
        {
            group = null;
            if (string.IsNullOrWhiteSpace(materialName))
                return false;

            var normalizedMaterialName = NormalizeMaterialName(materialName);
            if (_materialGroups.TryGetValue(normalizedMaterialName, out group))
                return true;

            var runtimeMaterial = FindLoadedMaterial(normalizedMaterialName);
            if (runtimeMaterial == null)
            {
                MaybeLogOnce(
                    _missingMaterialWarnings,
                    normalizedMaterialName,
                    $"[VFX_EnvironmentController] Material group not registered for key={normalizedMaterialName}");
                return false;
            }

            group = new MaterialGroup(normalizedMaterialName, runtimeMaterial);
            _materialGroups[normalizedMaterialName] = group;
            return true;
        }

        private static Material FindLoadedMaterial(string materialName)
        {
            // FindObjectsOfTypeAll returns every loaded Material, including ones not used in the
            // scene; the first one whose normalized name matches is returned.
            var materials = Resources.FindObjectsOfTypeAll<Material>();
            for (var i = 0; i < materials.Length; i++)
            {
                var material = materials[i];
                if (material == null || !MaterialNameEquals(material.name, materialName))
                    continue;
                return material;
            }

            return null;
        }

        /// <summary>
        /// Trims the name and removes one trailing " (Instance)" suffix, so " Kelp (Instance)"
        /// becomes "Kelp". Blank input gives the empty string.
        /// </summary>
        private static string NormalizeMaterialName(string materialName)
        {
            if (string.IsNullOrWhiteSpace(materialName))
                return string.Empty;

            var normalized = materialName.Trim();
            if (normalized.EndsWith(" (Instance)", StringComparison.Ordinal))
                normalized = normalized.Substring(0, normalized.Length - " (Instance)".Length);
            return normalized;
        }

        private static bool MaterialNameEquals(string a, string b)
        {
            return string.Equals(NormalizeMaterialName(a), NormalizeMaterialName(b), StringComparison.Ordinal);
        }

        /// <summary>
        /// Accepts anything ColorUtility.TryParseHtmlString accepts, plus bare six- or eight-digit
        /// hex. For example, "FF8800" fails as written and is retried as "#FF8800", while a
        /// six-letter name such as "yellow" already parses and is left unchanged.
        /// </summary>
        private static bool TryParseTimelineColor(string colorText, out Color color)
        {
            color = default;
            if (string.IsNullOrWhiteSpace(colorText))
                return false;

            var normalized = colorText.Trim();
            if (!normalized.StartsWith("#", StringComparison.Ordinal))
            {
                if ((normalized.Length == 6 || normalized.Length == 8) && !ColorUtility.TryParseHtmlString(normalized, out _))
                    normalized = "#" + normalized;
            }

            return ColorUtility.TryParseHtmlString(normalized, out color);
        }

        /// <summary>
        /// A null key is recorded as the empty string. The warning is logged only the first time a
        /// key is added to the given set.
        /// </summary>
        private static void MaybeLogOnce(HashSet<string> logSet, string key, string message)
        {
            if (logSet == null || !logSet.Add(key ?? string.Empty))
                return;

            Debug.LogWarning(message);
        }

        /// <summary>
        /// Collects everything drawn with one normalized material name: the instancing data's
        /// instance groups, whose property blocks are created on demand, and registered renderer
        /// material slots, each with its own reusable property block.
        /// </summary>
        private sealed class MaterialGroup
        {
            private readonly List<InstanceGroup> _instanceGroups = new List<InstanceGroup>();
            private readonly List<RendererTarget> _rendererTargets = new List<RendererTarget>();

            public MaterialGroup(string materialName, Material material)
            {
                MaterialName = materialName;
                SharedMaterial = material;
            }

            public string MaterialName { get; }
            public Material SharedMaterial { get; private set; }
            public MaterialEffectRuntimeState RuntimeState { get; } = new MaterialEffectRuntimeState();

            public void AddInstanceGroup(InstanceGroup group)
            {
                if (group == null)
                    return;

                _instanceGroups.Add(group);
                if (SharedMaterial == null)
                    SharedMaterial = group.material;
            }

            /// <summary>
            /// A linear scan rejects a second registration of the same renderer and slot index. The
            /// first registered material fills SharedMaterial if it is still null.
            /// </summary>
            public bool AddRendererTarget(Renderer renderer, int materialIndex, Material material)
            {
                if (renderer == null || material == null || materialIndex < 0)
                    return false;

                for (var i = 0; i < _rendererTargets.Count; i++)
                {
                    var target = _rendererTargets[i];
                    if (target.Renderer == renderer && target.MaterialIndex == materialIndex)
                        return false;
                }

                if (SharedMaterial == null)
                    SharedMaterial = material;

                _rendererTargets.Add(new RendererTarget(renderer, materialIndex, material));
                return true;
            }

            public void ClearRendererTargets()
            {
                _rendererTargets.Clear();
            }

            public void ApplyToAllBlocks(Dictionary<string, int> propertyIdCache, bool forceApply = false)
            {
                if (!forceApply && !RuntimeState.HasDirtyValues)
                    return;

                for (var i = 0; i < _instanceGroups.Count; i++)
                {
                    var group = _instanceGroups[i];
                    if (group == null)
                        continue;

                    if (group.propertyBlock == null)
                        group.propertyBlock = new MaterialPropertyBlock();

                    RuntimeState.ApplyTo(group.propertyBlock, group.material, propertyIdCache, forceApply);
                }

                for (var i = 0; i < _rendererTargets.Count; i++)
                {
                    var target = _rendererTargets[i];
                    if (target?.Renderer == null || target.Material == null)
                        continue;

                    // Reading the renderer's current block for this slot first keeps properties
                    // that were set on it elsewhere; only the runtime values are overwritten
                    // before the block is written back.
                    target.Renderer.GetPropertyBlock(target.PropertyBlock, target.MaterialIndex);
                    RuntimeState.ApplyTo(target.PropertyBlock, target.Material, propertyIdCache, forceApply);
                    target.Renderer.SetPropertyBlock(target.PropertyBlock, target.MaterialIndex);
                }

                // Dirty flags are cleared once all targets have been written, so each change is
                // pushed only once; targets added later receive it only through a forced push.
                RuntimeState.ClearDirty();
            }

            private sealed class RendererTarget
            {
                public RendererTarget(Renderer renderer, int materialIndex, Material material)
                {
                    Renderer = renderer;
                    MaterialIndex = materialIndex;
                    Material = material;
                }

                public Renderer Renderer { get; }
                public int MaterialIndex { get; }
                public Material Material { get; }
                public MaterialPropertyBlock PropertyBlock { get; } = new MaterialPropertyBlock();
            }
        }
    }

    public static class DictionaryExtensions
    {
        /// <summary>
        /// Calls the factory only when the key is missing and stores its result, so
        /// Shader.PropertyToID runs once per property name.
        /// </summary>
        public static TValue GetOrAdd<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, Func<TValue> factory)
        {
            if (dict.TryGetValue(key, out var value))
                return value;

            value = factory();
            dict[key] = value;
            return value;
        }
    }
}
