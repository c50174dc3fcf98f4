/*
 * Draws runtime IMGUI debug windows in Play mode for tuning light beam config settings and the
 * post-processing profile of a scene Volume. When cloning is on, each window edits a runtime copy.
 * The light beam settings are instantiated and pushed into the default ECS world through
 * StageLightShapeProfileConfigUtility. The volume profile copy is swapped into the volume's
 * sharedProfile, so edits leave the asset alone. Missing references are resolved again on each
 * draw: from a timeline authoring component, a Resources asset, or a scene search for volumes.
 * Typed numbers are kept as raw text per field key so half-typed input survives between frames,
 * and OnDisable releases both copies and gives the volume back its original profile.
 */
using System;
using System.Collections.Generic;
using StagelightEntitySystemRefactor;
using Elrenex.Features.Client.StageLight;
using Unity.Entities;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace StagelightEntitySystemRefactor
{
    public sealed partial class StageLightDebugExport : MonoBehaviour
    {
        /// <summary>
        /// Light beam window settings. The environment id picks which config in the settings list
        /// is edited and pushed; when the settings or the id are left empty,
        /// ResolveLightBeamConfigFallbacks fills them in.
        /// </summary>
        [Header("Light Beam Config Runtime UI")]
        public bool showLightBeamConfigSettingsUi;
        public LightBeamConfigSettings lightBeamConfigSettings;
        public string lightBeamConfigEnvironmentId;
        /// <summary>
        /// When true, edits go to an Instantiate copy of the settings asset rather than the asset
        /// itself; the copy is rebuilt whenever the assigned asset or environment id changes.
        /// </summary>
        public bool cloneLightBeamConfigSettingsForRuntime = true;
        /// <summary>
        /// Auto apply pushes profiles to the ECS world after any field or selection change, without
        /// logging; the Apply button always pushes and logs.
        /// </summary>
        public bool autoApplyLightBeamConfigChanges = true;
        public bool saveLightBeamConfigChangesToAsset = true;
        /// <summary>
        /// Screen position of the window. Width and height are in unscaled units, so on screen the
        /// window spans width times lightBeamConfigUiScale.
        /// </summary>
        public Rect lightBeamConfigUiRect = new Rect(12f, 12f, 420f, 620f);
        /// <summary>
        /// ClampUiScale clamps this to 0.6..2 again whenever it is drawn or used, so values set
        /// outside the range from code are corrected.
        /// </summary>
        [Range(0.6f, 2f)]
        public float lightBeamConfigUiScale = 1f;

        [Header("Global Volume Runtime UI")]
        public bool showGlobalVolumeSettingsUi;
        /// <summary>
        /// Volume whose settings and profile are edited; when empty, ResolveGlobalVolumeFallback
        /// searches for it by name first and then by having any profile.
        /// </summary>
        public Volume globalVolume;
        /// <summary>
        /// When true, the volume's sharedProfile is replaced by a DontSave copy so edits do not
        /// change the profile asset; the original goes back on release.
        /// </summary>
        public bool cloneGlobalVolumeProfileForRuntime = true;
        /// <summary>
        /// Sits at x 444 by default, which is 12 + 420 + 12, so it opens just right of the light
        /// beam window.
        /// </summary>
        public Rect globalVolumeUiRect = new Rect(444f, 12f, 380f, 560f);
        [Range(0.6f, 2f)]
        public float globalVolumeUiScale = 1f;

        /// <summary>
        /// Object that is actually edited and pushed: a copy when cloning is on, otherwise the same
        /// object as lightBeamConfigSettings.
        /// </summary>
        private LightBeamConfigSettings m_LightBeamRuntimeSettings;
        /// <summary>
        /// Asset and environment id the current runtime object was built from;
        /// EnsureRuntimeLightBeamConfigSettings compares them with the inspector fields to notice a
        /// change and rebuild.
        /// </summary>
        private LightBeamConfigSettings m_LightBeamSourceSettings;
        private string m_LightBeamSourceEnvironmentId;
        /// <summary>
        /// Environment id used to find the selected config; it starts as the inspector id and
        /// follows the selector when another config is clicked.
        /// </summary>
        private string m_LightBeamRuntimeEnvironmentId;
        /// <summary>
        /// -1 means no config has been resolved yet; EnsureRuntimeLightBeamConfigSettings and
        /// GetSelectedLightBeamConfig re-resolve it lazily.
        /// </summary>
        private int m_LightBeamSelectedConfigIndex = -1;
        private Vector2 m_LightBeamConfigScroll;
        /// <summary>
        /// Raw text typed into each light beam number field, keyed per field, so input that does
        /// not parse yet, such as "-" or "1.", stays visible between frames.
        /// </summary>
        private readonly Dictionary<string, string> m_LightBeamFloatText = new Dictionary<string, string>(32);

        /// <summary>
        /// The copy swapped into the volume and the profile it came from; both refer to one object
        /// when cloning is off, which the release step checks so it never destroys the source.
        /// </summary>
        private VolumeProfile m_GlobalVolumeRuntimeProfile;
        private VolumeProfile m_GlobalVolumeSourceProfile;
        private Vector2 m_GlobalVolumeScroll;
        /// <summary>
        /// Raw text for volume parameters and color channels, keyed like "Bloom:intensity" or
        /// "Vignette:color:r".
        /// </summary>
        private readonly Dictionary<string, string> m_GlobalVolumeFloatText = new Dictionary<string, string>(32);

        /// <summary>
        /// Destroys the runtime copies and restores the volume's original profile, so a disabled
        /// component leaves no runtime objects attached to the scene.
        /// </summary>
        private void OnDisable()
        {
            ReleaseRuntimeLightBeamConfigClone();
            ReleaseRuntimeGlobalVolumeProfile();
        }

        /// <summary>
        /// Windows are drawn only in Play mode. Each call draws them again and stores the returned
        /// rect, which is how a dragged position is kept.
        /// </summary>
        private void OnGUI()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            if (showLightBeamConfigSettingsUi)
            {
                lightBeamConfigUiRect = DrawScaledWindow(
                    GetInstanceID(),
                    lightBeamConfigUiRect,
                    DrawLightBeamConfigWindow,
                    "LightBeamConfigSettings",
                    lightBeamConfigUiScale);
            }

            if (showGlobalVolumeSettingsUi)
            {
                // The id is offset by 10000 so the two windows get different ids; GUI.Window uses
                // the id to tell windows apart.
                globalVolumeUiRect = DrawScaledWindow(
                    GetInstanceID() + 10000,
                    globalVolumeUiRect,
                    DrawGlobalVolumeWindow,
                    "Global Volume",
                    globalVolumeUiScale);
            }
        }

        /// <summary>
        /// Runs in order: scale control, resolve settings, applied state, options and buttons,
        /// config selector, then the fields of the selected config. Field changes are gathered with
        /// |= and applied once after the loop, not once per field.
        /// </summary>
        private void DrawLightBeamConfigWindow(int windowId)
        {
            DrawUiScaleControl("UI Scale", ref lightBeamConfigUiScale);

            // This also resolves fallbacks and rebuilds the runtime copy when the source or
            // environment id changed, so it must run before anything reads
            // m_LightBeamRuntimeSettings.
            if (!EnsureRuntimeLightBeamConfigSettings())
            {
                GUILayout.Label("LightBeamConfigSettings is missing.");
                if (GUILayout.Button("Find From Timeline"))
                {
                    ResolveLightBeamConfigFallbacks();
                }

                // Only the top 24-pixel strip, where the title sits, drags the window; the 10000
                // width just covers any window width.
                GUI.DragWindow(new Rect(0f, 0f, 10000f, 24f));
                return;
            }

            DrawAppliedShapeProfileState();
            GUILayout.Space(6f);
            autoApplyLightBeamConfigChanges = GUILayout.Toggle(autoApplyLightBeamConfigChanges, "Auto Apply");
            saveLightBeamConfigChangesToAsset = GUILayout.Toggle(saveLightBeamConfigChangesToAsset, "Save ScriptableObject");

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Apply"))
            {
                ApplyRuntimeLightBeamConfigProfiles(true);
            }

            if (GUILayout.Button("Reset Runtime"))
            {
                ResetRuntimeLightBeamConfigSettings();
            }

            GUILayout.EndHorizontal();

            GUILayout.Space(6f);
            // When auto apply is on, a newly selected config is pushed at once, so the ECS world
            // follows the environment shown.
            if (DrawLightBeamConfigSelector() && autoApplyLightBeamConfigChanges)
            {
                ApplyRuntimeLightBeamConfigProfiles(false);
            }

            var selectedConfig = GetSelectedLightBeamConfig();
            if (selectedConfig == null)
            {
                GUILayout.Label("No config selected.");
                GUI.DragWindow(new Rect(0f, 0f, 10000f, 24f));
                return;
            }

            GUILayout.Label("Editing env: " + SafeLabel(selectedConfig.environmentId));

            bool changed = false;
            m_LightBeamConfigScroll = GUILayout.BeginScrollView(m_LightBeamConfigScroll);

            if (selectedConfig.fieldProperties != null)
            {
                for (int i = 0; i < selectedConfig.fieldProperties.Count; i++)
                {
                    FieldPropertiesLightBeamConfig field = selectedConfig.fieldProperties[i];
                    // Null entries are skipped but keep their index i, so text keys stay tied to
                    // the list position.
                    if (field == null)
                    {
                        continue;
                    }

                    // |= evaluates the right side every time, so every field is drawn even after
                    // an earlier one changed; with || the later fields would not be drawn that
                    // frame.
                    changed |= DrawLightBeamField(selectedConfig.environmentId, i, field);
                }
            }

            GUILayout.EndScrollView();

            if (changed && autoApplyLightBeamConfigChanges)
            {
                ApplyRuntimeLightBeamConfigProfiles(false);
            }

            GUI.DragWindow(new Rect(0f, 0f, 10000f, 24f));
        }

        /// <summary>
        /// Draws a window under a uniform GUI scale around the screen origin. The position is
        /// divided by the scale going in and multiplied coming out, so the window stays at the same
        /// screen pixels; the size stays in unscaled units and so grows on screen. Example: scale 2
        /// and x 444 gives 222 in scaled space, drawn at 444; dragging to scaled x 230 stores 460.
        /// The previous matrix is restored so later GUI code draws unscaled.
        /// </summary>
        private Rect DrawScaledWindow(
            int id,
            Rect rect,
            GUI.WindowFunction drawWindow,
            string title,
            float scale)
        {
            scale = ClampUiScale(scale);
            Matrix4x4 previousMatrix = GUI.matrix;
            GUIUtility.ScaleAroundPivot(new Vector2(scale, scale), Vector2.zero);

            Rect scaledRect = new Rect(rect.x / scale, rect.y / scale, rect.width, rect.height);
            scaledRect = GUI.Window(id, scaledRect, drawWindow, title);

            GUI.matrix = previousMatrix;
            rect.x = scaledRect.x * scale;
            rect.y = scaledRect.y * scale;
            rect.width = scaledRect.width;
            rect.height = scaledRect.height;
            return rect;
        }

        /// <summary>
        /// Clamps first so an out-of-range inspector value is corrected before the slider shows it;
        /// the 1x button overrides the slider result for this frame.
        /// </summary>
        private void DrawUiScaleControl(string label, ref float scale)
        {
            scale = ClampUiScale(scale);

            GUILayout.BeginHorizontal();
            GUILayout.Label(label, GUILayout.Width(76f));
            float sliderValue = GUILayout.HorizontalSlider(scale, 0.6f, 2f);
            GUILayout.Label(sliderValue.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture), GUILayout.Width(42f));
            if (GUILayout.Button("1x", GUILayout.Width(36f)))
            {
                sliderValue = 1f;
            }
            GUILayout.EndHorizontal();

            scale = ClampUiScale(sliderValue);
        }

        private static float ClampUiScale(float scale)
        {
            return Mathf.Clamp(scale, 0.6f, 2f);
        }

        /// <summary>
        /// Shows the state of the first entity that carries both the shape profile config state and
        /// its profile buffer, or placeholders when there is no world or no such entity.
        /// </summary>
        private void DrawAppliedShapeProfileState()
        {
            if (TryGetAppliedShapeProfileState(out var state, out int profileCount))
            {
                GUILayout.Label($"Applied env: {state.environmentId}");
                GUILayout.Label($"Version: {state.version}  Hash: {state.sourceHash}");
                GUILayout.Label($"Profiles: {profileCount}");
            }
            else
            {
                GUILayout.Label("Applied env: <none>");
                GUILayout.Label("Profiles: 0");
            }
        }

        /// <summary>
        /// Draws one button-styled toggle per config and returns true only when a different config
        /// was clicked; clicking the selected one again changes nothing. Null configs are labelled
        /// "Config i" and select an empty environment id. The text cache is cleared so the new
        /// config's fields show its stored values.
        /// </summary>
        private bool DrawLightBeamConfigSelector()
        {
            LightBeamConfigSettings settings = m_LightBeamRuntimeSettings;
            if (settings == null || settings.Configs == null || settings.Configs.Count == 0)
            {
                return false;
            }

            GUILayout.Label("Configs");
            bool changed = false;
            for (int i = 0; i < settings.Configs.Count; i++)
            {
                LightBeamConfig config = settings.Configs[i];
                string label = config != null ? SafeLabel(config.environmentId) : $"Config {i}";
                bool selected = i == m_LightBeamSelectedConfigIndex;
                bool isClicked = GUILayout.Toggle(selected, label, GUI.skin.button);
                if (isClicked && !selected)
                {
                    m_LightBeamSelectedConfigIndex = i;
                    m_LightBeamRuntimeEnvironmentId = config != null ? config.environmentId : string.Empty;
                    m_LightBeamFloatText.Clear();
                    changed = true;
                }
            }

            return changed;
        }

        private bool DrawLightBeamField(string environmentId, int index, FieldPropertiesLightBeamConfig field)
        {
            bool changed = false;
            // The key joins environment id, list index and shape type; env "A" at index 2 gives
            // "A:2:<shape>:spotAngle", so each field keeps its own typed text.
            string key = $"{environmentId}:{index}:{field.shapeBeamType}";

            GUILayout.BeginVertical(GUI.skin.box);
            GUILayout.Label($"{index}. {field.shapeBeamType}");
            // Values are passed by ref, so a parsed number is written straight into field, the
            // element of the selected config in the runtime settings.
            changed |= DrawFloatField(key + ":fallOffEnd", "fallOffEnd", ref field.fallOffEnd, 128f);
            changed |= DrawFloatField(key + ":spotAngle", "spotAngle", ref field.spotAngle, 128f);
            changed |= DrawFloatField(key + ":coneRadiusStart", "coneRadiusStart", ref field.coneRadiusStart, 128f);
            changed |= DrawFloatField(key + ":fresnelPow", "fresnelPow", ref field.fresnelPow, 128f);
            changed |= DrawVector3Field(key + ":localScale", "localScale", ref field.localScale);
            GUILayout.EndVertical();

            return changed;
        }

        /// <summary>
        /// Edits the three components in place through ref and reports a change if any of them
        /// changed; the component keys end in ":x", ":y" and ":z".
        /// </summary>
        private bool DrawVector3Field(string key, string label, ref Vector3 value)
        {
            bool changed = false;
            GUILayout.Label(label);
            GUILayout.BeginHorizontal();
            changed |= DrawFloatField(key + ":x", "x", ref value.x, 24f);
            changed |= DrawFloatField(key + ":y", "y", ref value.y, 24f);
            changed |= DrawFloatField(key + ":z", "z", ref value.z, 24f);
            GUILayout.EndHorizontal();
            return changed;
        }

        /// <summary>
        /// Returns true only when the typed text parses under the invariant culture and differs
        /// from the current value. Once a key has cached text, the field shows that text instead of
        /// the value until the cache is cleared. Example: typing "1." keeps "1." and leaves the
        /// value; "1.5" then sets 1.5; editing to "1.50" updates the text but reports no change,
        /// because Mathf.Approximately matches.
        /// </summary>
        private bool DrawFloatField(string key, string label, ref float value, float labelWidth = 128f)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(label, GUILayout.Width(labelWidth));

            if (!m_LightBeamFloatText.TryGetValue(key, out string text))
            {
                text = value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
            }

            string nextText = GUILayout.TextField(text, GUILayout.Width(86f));
            bool changed = false;
            if (!string.Equals(nextText, text, StringComparison.Ordinal))
            {
                m_LightBeamFloatText[key] = nextText;
                if (float.TryParse(nextText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float parsed) && !Mathf.Approximately(value, parsed))
                {
                    value = parsed;
                    changed = true;
                }
            }

            GUILayout.EndHorizontal();
            return changed;
        }

        /// <summary>
        /// Returns false when no settings can be found. Rebuilds the runtime object when there is
        /// none, or when the inspector asset or environment id differ from what it was built from.
        /// The old copy is released before the source fields are overwritten, because the release
        /// step compares against them. The copy gets a "_Runtime" name suffix and DontSave so it is
        /// not saved with the scene.
        /// </summary>
        private bool EnsureRuntimeLightBeamConfigSettings()
        {
            ResolveLightBeamConfigFallbacks();

            if (lightBeamConfigSettings == null)
            {
                return false;
            }

            bool sameSource = m_LightBeamSourceSettings == lightBeamConfigSettings;
            bool sameEnvironment = string.Equals(m_LightBeamSourceEnvironmentId, lightBeamConfigEnvironmentId, StringComparison.Ordinal);
            if (m_LightBeamRuntimeSettings == null || !sameSource || !sameEnvironment)
            {
                ReleaseRuntimeLightBeamConfigClone();
                m_LightBeamSourceSettings = lightBeamConfigSettings;
                m_LightBeamSourceEnvironmentId = lightBeamConfigEnvironmentId;
                m_LightBeamRuntimeEnvironmentId = lightBeamConfigEnvironmentId;
                m_LightBeamRuntimeSettings = cloneLightBeamConfigSettingsForRuntime
                    ? Instantiate(lightBeamConfigSettings)
                    : lightBeamConfigSettings;
                // Only a real copy is renamed; in non-clone mode, renaming would rename the asset
                // itself.
                if (m_LightBeamRuntimeSettings != null && m_LightBeamRuntimeSettings != lightBeamConfigSettings)
                {
                    m_LightBeamRuntimeSettings.name = lightBeamConfigSettings.name + "_Runtime";
                    m_LightBeamRuntimeSettings.hideFlags = HideFlags.DontSave;
                }
                m_LightBeamSelectedConfigIndex = FindLightBeamConfigIndex(
                    m_LightBeamRuntimeSettings,
                    m_LightBeamRuntimeEnvironmentId);
                m_LightBeamFloatText.Clear();
            }

            // Retries the lookup when an earlier build found no config, for example because the
            // list was empty then.
            if (m_LightBeamSelectedConfigIndex < 0)
            {
                m_LightBeamSelectedConfigIndex = FindLightBeamConfigIndex(
                    m_LightBeamRuntimeSettings,
                    m_LightBeamRuntimeEnvironmentId);
            }

            return m_LightBeamRuntimeSettings != null;
        }

        /// <summary>
        /// Returns early when both fields are already set. Otherwise it fills only the empty ones:
        /// first from a StageLightTimelineAuthoring on this object, then from any in the scene
        /// including inactive ones, and last it loads the settings from Resources by name. An
        /// environment id set here counts as a change, so the next Ensure call rebuilds the runtime
        /// copy.
        /// </summary>
        private void ResolveLightBeamConfigFallbacks()
        {
            if (lightBeamConfigSettings != null && !string.IsNullOrWhiteSpace(lightBeamConfigEnvironmentId))
            {
                return;
            }

            StageLightTimelineAuthoring authoring = GetComponent<StageLightTimelineAuthoring>();
            if (authoring == null)
            {
                authoring = FindObjectOfType<StageLightTimelineAuthoring>(true);
            }

            if (authoring != null)
            {
                if (lightBeamConfigSettings == null)
                {
                    lightBeamConfigSettings = authoring.lightBeamConfigSettings;
                }

                if (string.IsNullOrWhiteSpace(lightBeamConfigEnvironmentId))
                {
                    lightBeamConfigEnvironmentId = authoring.lightBeamConfigEnvironmentId;
                }
            }

            if (lightBeamConfigSettings == null)
            {
                lightBeamConfigSettings = Resources.Load<LightBeamConfigSettings>("LightBeamPropertiesConfig");
            }
        }

        /// <summary>
        /// Clearing the recorded source forces the next Ensure call to build a fresh copy from the
        /// asset, which drops runtime edits when cloning is on; the result is then pushed with
        /// logging.
        /// </summary>
        private void ResetRuntimeLightBeamConfigSettings()
        {
            ReleaseRuntimeLightBeamConfigClone();
            m_LightBeamSourceSettings = null;
            m_LightBeamSourceEnvironmentId = null;
            m_LightBeamRuntimeEnvironmentId = lightBeamConfigEnvironmentId;
            m_LightBeamSelectedConfigIndex = -1;
            m_LightBeamFloatText.Clear();
            if (EnsureRuntimeLightBeamConfigSettings())
            {
                ApplyRuntimeLightBeamConfigProfiles(true);
            }
        }

        /// <summary>
        /// Destroys the runtime object only when it is neither the recorded source nor the
        /// inspector asset, so non-clone mode never destroys an asset. Destroy is used in Play mode
        /// and DestroyImmediate otherwise, since Destroy cannot be used in edit mode.
        /// </summary>
        private void ReleaseRuntimeLightBeamConfigClone()
        {
            if (m_LightBeamRuntimeSettings != null &&
                m_LightBeamRuntimeSettings != m_LightBeamSourceSettings &&
                m_LightBeamRuntimeSettings != lightBeamConfigSettings)
            {
                if (Application.isPlaying)
                {
                    Destroy(m_LightBeamRuntimeSettings);
                }
                else
                {
                    DestroyImmediate(m_LightBeamRuntimeSettings);
                }
            }

            m_LightBeamRuntimeSettings = null;
        }

        /// <summary>
        /// Pushes the selected environment's profiles into the default world's EntityManager
        /// through StageLightShapeProfileConfigUtility.TryPushProfiles; the copy to the source
        /// asset runs only when that push reports success. log controls both the warning and the
        /// success message, so auto apply passes false to avoid a log line on every keystroke.
        /// </summary>
        private void ApplyRuntimeLightBeamConfigProfiles(bool log)
        {
            if (!EnsureRuntimeLightBeamConfigSettings())
            {
                return;
            }

            World world = World.DefaultGameObjectInjectionWorld;
            if (world == null || !world.IsCreated)
            {
                if (log)
                {
                    Debug.LogWarning("[StagelightEntitySystemRefactor/LightBeamConfigUI] No default ECS world is available.");
                }
                return;
            }

            string environmentId = GetSelectedLightBeamEnvironmentId();
            bool applied = StageLightShapeProfileConfigUtility.TryPushProfiles(
                world.EntityManager,
                m_LightBeamRuntimeSettings,
                environmentId,
                warnIfMissing: true);

            bool savedAsset = false;
            if (applied && saveLightBeamConfigChangesToAsset)
            {
                savedAsset = SaveRuntimeLightBeamConfigToSourceAsset(log);
            }

            if (log && applied)
            {
                Debug.Log($"[StagelightEntitySystemRefactor/LightBeamConfigUI] Applied LightBeamConfigSettings env={environmentId} savedAsset={savedAsset}.");
            }
        }

        /// <summary>
        /// Copies the runtime object's values onto the inspector asset by a JsonUtility round trip,
        /// skipped when both are the same object. Every path returns false, so the caller's
        /// savedAsset flag stays false.
        /// </summary>
        private bool SaveRuntimeLightBeamConfigToSourceAsset(bool log)
        {
            if (lightBeamConfigSettings == null || m_LightBeamRuntimeSettings == null)
            {
                return false;
            }

            if (m_LightBeamRuntimeSettings != lightBeamConfigSettings)
            {
                JsonUtility.FromJsonOverwrite(JsonUtility.ToJson(m_LightBeamRuntimeSettings), lightBeamConfigSettings);
            }

            if (log)
            {
                Debug.LogWarning("[StagelightEntitySystemRefactor/LightBeamConfigUI] Runtime asset save is only supported in the Unity Editor.");
            }

            return false;
        }

        /// <summary>
        /// The query is disposed in finally on every return path, and the Temp entity array by
        /// using. Only the first matching entity is read, and its buffer is fetched read-only.
        /// </summary>
        private bool TryGetAppliedShapeProfileState(
            out StageLightShapeProfileConfigState state,
            out int profileCount)
        {
            state = default;
            profileCount = 0;

            World world = World.DefaultGameObjectInjectionWorld;
            if (world == null || !world.IsCreated)
            {
                return false;
            }

            EntityManager em = world.EntityManager;
            EntityQuery query = em.CreateEntityQuery(
                ComponentType.ReadOnly<StageLightShapeProfileConfigState>(),
                ComponentType.ReadOnly<StageLightShapeProfileElement>());
            try
            {
                if (query.IsEmptyIgnoreFilter)
                {
                    return false;
                }

                using (Unity.Collections.NativeArray<Entity> entities = query.ToEntityArray(Unity.Collections.Allocator.Temp))
                {
                    if (entities.Length == 0)
                    {
                        return false;
                    }

                    Entity entity = entities[0];
                    state = em.GetComponentData<StageLightShapeProfileConfigState>(entity);
                    profileCount = em.GetBuffer<StageLightShapeProfileElement>(entity, true).Length;
                    return true;
                }
            }
            finally
            {
                query.Dispose();
            }
        }

        /// <summary>
        /// Returns null when there are no configs. An index of -1 or past the end, for example
        /// after the list shrank, is re-resolved from the environment id before use.
        /// </summary>
        private LightBeamConfig GetSelectedLightBeamConfig()
        {
            LightBeamConfigSettings settings = m_LightBeamRuntimeSettings;
            if (settings == null || settings.Configs == null || settings.Configs.Count == 0)
            {
                return null;
            }

            if (m_LightBeamSelectedConfigIndex < 0 || m_LightBeamSelectedConfigIndex >= settings.Configs.Count)
            {
                m_LightBeamSelectedConfigIndex = FindLightBeamConfigIndex(settings, m_LightBeamRuntimeEnvironmentId);
            }

            return m_LightBeamSelectedConfigIndex >= 0 && m_LightBeamSelectedConfigIndex < settings.Configs.Count
                ? settings.Configs[m_LightBeamSelectedConfigIndex]
                : null;
        }

        /// <summary>
        /// Prefers the selected config's own id and falls back to the tracked runtime id when the
        /// config is missing or its id is blank; the result may be null.
        /// </summary>
        private string GetSelectedLightBeamEnvironmentId()
        {
            LightBeamConfig config = GetSelectedLightBeamConfig();
            if (config != null && !string.IsNullOrWhiteSpace(config.environmentId))
            {
                return config.environmentId;
            }

            return m_LightBeamRuntimeEnvironmentId;
        }

        /// <summary>
        /// Matches the trimmed id case-insensitively, so " Stage " finds "stage". With a blank id
        /// or no match it returns 0, the first config; it returns -1 only when there are no configs
        /// at all.
        /// </summary>
        private static int FindLightBeamConfigIndex(LightBeamConfigSettings settings, string environmentId)
        {
            if (settings == null || settings.Configs == null || settings.Configs.Count == 0)
            {
                return -1;
            }

            if (!string.IsNullOrWhiteSpace(environmentId))
            {
                string trimmed = environmentId.Trim();
                for (int i = 0; i < settings.Configs.Count; i++)
                {
                    LightBeamConfig config = settings.Configs[i];
                    if (config != null && string.Equals(config.environmentId, trimmed, StringComparison.OrdinalIgnoreCase))
                    {
                        return i;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Blank or null ids are shown as "&lt;default&gt;".
        /// </summary>
        private static string SafeLabel(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? "<default>" : value;
        }

        /// <summary>
        /// Resolves the volume on every draw, then shows the enable, weight and global controls on
        /// the volume itself before touching any profile. Profile edits happen only after
        /// EnsureRuntimeGlobalVolumeProfile has swapped in the runtime copy, so with cloning on the
        /// controls below edit the copy.
        /// </summary>
        private void DrawGlobalVolumeWindow(int windowId)
        {
            DrawUiScaleControl("UI Scale", ref globalVolumeUiScale);

            ResolveGlobalVolumeFallback();
            if (globalVolume == null)
            {
                GUILayout.Label("Global Volume is missing.");
                if (GUILayout.Button("Find Global Volume"))
                {
                    ResolveGlobalVolumeFallback(true);
                }

                GUI.DragWindow(new Rect(0f, 0f, 10000f, 24f));
                return;
            }

            // Counts as enabled only when the GameObject is active and the component is enabled;
            // toggling sets both.
            bool currentEnabled = globalVolume.gameObject.activeSelf && globalVolume.enabled;
            bool nextEnabled = GUILayout.Toggle(currentEnabled, "Enable Global Volume");
            if (nextEnabled != currentEnabled)
            {
                SetGlobalVolumeEnabled(nextEnabled);
            }

            GUILayout.BeginHorizontal();
            GUILayout.Label("Weight", GUILayout.Width(96f));
            float weight = GUILayout.HorizontalSlider(globalVolume.weight, 0f, 1f);
            GUILayout.Label(weight.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture), GUILayout.Width(48f));
            GUILayout.EndHorizontal();
            // The weight is written only when the slider moved, so an untouched slider does not
            // rewrite it every frame.
            if (!Mathf.Approximately(globalVolume.weight, weight))
            {
                globalVolume.weight = weight;
            }

            globalVolume.isGlobal = GUILayout.Toggle(globalVolume.isGlobal, "Is Global");

            VolumeProfile profile = EnsureRuntimeGlobalVolumeProfile();
            if (profile == null)
            {
                GUILayout.Label("Volume profile is missing.");
                if (GUILayout.Button("Find Profile"))
                {
                    ResolveGlobalVolumeFallback(true);
                }

                GUI.DragWindow(new Rect(0f, 0f, 10000f, 24f));
                return;
            }

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Reset Runtime Profile"))
            {
                ResetRuntimeGlobalVolumeProfile();
            }
            GUILayout.EndHorizontal();

            m_GlobalVolumeScroll = GUILayout.BeginScrollView(m_GlobalVolumeScroll);

            DrawBloomControls(profile);
            DrawColorAdjustmentsControls(profile);
            DrawVignetteControls(profile);
            DrawTonemappingControls(profile);

            GUILayout.EndScrollView();
            GUI.DragWindow(new Rect(0f, 0f, 10000f, 24f));
        }

        /// <summary>
        /// Each section is skipped when the profile has no such component; no component is ever
        /// added. The component toggle switches the whole effect, and the per-parameter checkboxes
        /// switch its overrides.
        /// </summary>
        private void DrawBloomControls(VolumeProfile profile)
        {
            if (!TryGetVolumeComponent(profile, out Bloom bloom))
            {
                return;
            }

            GUILayout.BeginVertical(GUI.skin.box);
            bloom.active = GUILayout.Toggle(bloom.active, "Bloom");
            DrawVolumeFloatParameter("Bloom:threshold", "Threshold", bloom.threshold, 0f, 5f);
            DrawVolumeFloatParameter("Bloom:intensity", "Intensity", bloom.intensity, 0f, 20f);
            DrawVolumeFloatParameter("Bloom:scatter", "Scatter", bloom.scatter, 0f, 1f);
            DrawVolumeFloatParameter("Bloom:clamp", "Clamp", bloom.clamp, 0f, 20f);
            DrawVolumeColorParameter("Bloom:tint", "Tint", bloom.tint);
            GUILayout.EndVertical();
        }

        private void DrawColorAdjustmentsControls(VolumeProfile profile)
        {
            if (!TryGetVolumeComponent(profile, out ColorAdjustments colorAdjustments))
            {
                return;
            }

            GUILayout.BeginVertical(GUI.skin.box);
            colorAdjustments.active = GUILayout.Toggle(colorAdjustments.active, "Color Adjustments");
            DrawVolumeFloatParameter("ColorAdjustments:postExposure", "Post Exposure", colorAdjustments.postExposure, -5f, 5f);
            DrawVolumeFloatParameter("ColorAdjustments:contrast", "Contrast", colorAdjustments.contrast, -100f, 100f);
            DrawVolumeColorParameter("ColorAdjustments:colorFilter", "Color Filter", colorAdjustments.colorFilter);
            DrawVolumeFloatParameter("ColorAdjustments:hueShift", "Hue Shift", colorAdjustments.hueShift, -180f, 180f);
            DrawVolumeFloatParameter("ColorAdjustments:saturation", "Saturation", colorAdjustments.saturation, -100f, 100f);
            GUILayout.EndVertical();
        }

        private void DrawVignetteControls(VolumeProfile profile)
        {
            if (!TryGetVolumeComponent(profile, out Vignette vignette))
            {
                return;
            }

            GUILayout.BeginVertical(GUI.skin.box);
            vignette.active = GUILayout.Toggle(vignette.active, "Vignette");
            DrawVolumeColorParameter("Vignette:color", "Color", vignette.color);
            DrawVolumeFloatParameter("Vignette:intensity", "Intensity", vignette.intensity, 0f, 1f);
            DrawVolumeFloatParameter("Vignette:smoothness", "Smoothness", vignette.smoothness, 0f, 1f);
            // The Rounded value can be edited only while its override is on.
            vignette.rounded.overrideState = GUILayout.Toggle(vignette.rounded.overrideState, "Rounded Override");
            if (vignette.rounded.overrideState)
            {
                vignette.rounded.value = GUILayout.Toggle(vignette.rounded.value, "Rounded");
            }
            GUILayout.EndVertical();
        }

        private void DrawTonemappingControls(VolumeProfile profile)
        {
            if (!TryGetVolumeComponent(profile, out Tonemapping tonemapping))
            {
                return;
            }

            GUILayout.BeginVertical(GUI.skin.box);
            tonemapping.active = GUILayout.Toggle(tonemapping.active, "Tonemapping");
            // The mode buttons are shown only while the override is on, and they set the mode
            // directly.
            tonemapping.mode.overrideState = GUILayout.Toggle(tonemapping.mode.overrideState, "Mode Override");
            if (tonemapping.mode.overrideState)
            {
                TonemappingMode mode = tonemapping.mode.value;
                GUILayout.Label($"Mode: {mode}");
                GUILayout.BeginHorizontal();
                if (GUILayout.Button("None"))
                {
                    tonemapping.mode.value = TonemappingMode.None;
                }
                if (GUILayout.Button("Neutral"))
                {
                    tonemapping.mode.value = TonemappingMode.Neutral;
                }
                if (GUILayout.Button("ACES"))
                {
                    tonemapping.mode.value = TonemappingMode.ACES;
                }
                GUILayout.EndHorizontal();
            }
            GUILayout.EndVertical();
        }

        /// <summary>
        /// The slider and the text field both edit the value. Changed text wins when it parses and
        /// is clamped to min..max: "30" for bloom intensity (0..20) becomes 20, while the field
        /// still shows "30". If only the slider moved, the cached text follows the slider. Any
        /// change also turns the override on so it takes effect in the profile.
        /// </summary>
        private void DrawVolumeFloatParameter(string key, string label, FloatParameter parameter, float min, float max)
        {
            if (parameter == null)
            {
                return;
            }

            GUILayout.BeginHorizontal();
            parameter.overrideState = GUILayout.Toggle(parameter.overrideState, string.Empty, GUILayout.Width(20f));
            GUILayout.Label(label, GUILayout.Width(104f));
            float value = GUILayout.HorizontalSlider(parameter.value, min, max, GUILayout.Width(130f));
            GUILayout.Label(value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture), GUILayout.Width(54f));
            if (!m_GlobalVolumeFloatText.TryGetValue(key, out string text))
            {
                text = parameter.value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
            }

            string nextText = GUILayout.TextField(text, GUILayout.Width(64f));
            if (!string.Equals(nextText, text, StringComparison.Ordinal))
            {
                m_GlobalVolumeFloatText[key] = nextText;
                if (float.TryParse(nextText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float parsed))
                {
                    value = Mathf.Clamp(parsed, min, max);
                }
            }
            else if (!Mathf.Approximately(parameter.value, value))
            {
                m_GlobalVolumeFloatText[key] = value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
            }

            if (!Mathf.Approximately(parameter.value, value))
            {
                parameter.overrideState = true;
                parameter.value = value;
            }
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// The color is copied to a local, edited channel by channel, and written back as a whole
        /// only if a channel changed, since the parameter's value cannot be edited per channel by
        /// ref; a change also forces the override on.
        /// </summary>
        private void DrawVolumeColorParameter(string key, string label, ColorParameter parameter)
        {
            if (parameter == null)
            {
                return;
            }

            bool changed = false;
            GUILayout.BeginVertical();
            parameter.overrideState = GUILayout.Toggle(parameter.overrideState, label + " Override");
            Color color = parameter.value;
            changed |= DrawColorChannel(key + ":r", "R", ref color.r);
            changed |= DrawColorChannel(key + ":g", "G", ref color.g);
            changed |= DrawColorChannel(key + ":b", "B", ref color.b);
            changed |= DrawColorChannel(key + ":a", "A", ref color.a);

            if (changed)
            {
                parameter.overrideState = true;
                parameter.value = color;
            }
            GUILayout.EndVertical();
        }

        /// <summary>
        /// Uses the same slider and text pairing as the float parameters but clamps to 0..1, so
        /// typing "1.5" stores 1. Returns whether the channel changed.
        /// </summary>
        private bool DrawColorChannel(string key, string label, ref float value)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(label, GUILayout.Width(24f));
            float next = GUILayout.HorizontalSlider(value, 0f, 1f, GUILayout.Width(150f));
            GUILayout.Label(next.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture), GUILayout.Width(54f));

            if (!m_GlobalVolumeFloatText.TryGetValue(key, out string text))
            {
                text = value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
            }

            string nextText = GUILayout.TextField(text, GUILayout.Width(64f));
            if (!string.Equals(nextText, text, StringComparison.Ordinal))
            {
                m_GlobalVolumeFloatText[key] = nextText;
                if (float.TryParse(nextText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float parsed))
                {
                    next = Mathf.Clamp01(parsed);
                }
            }
            else if (!Mathf.Approximately(value, next))
            {
                m_GlobalVolumeFloatText[key] = next.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
            }
            bool changed = !Mathf.Approximately(value, next);
            if (changed)
            {
                value = next;
            }
            GUILayout.EndHorizontal();
            return changed;
        }

        /// <summary>
        /// Without force, an assigned volume is kept. The search includes inactive objects and
        /// prefers a volume whose GameObject is named "Global Volume" in any case, then any volume
        /// with a profile; when nothing matches, the current reference stays.
        /// </summary>
        private void ResolveGlobalVolumeFallback(bool force = false)
        {
            if (globalVolume != null && !force)
            {
                return;
            }

            Volume[] volumes = FindObjectsOfType<Volume>(true);
            for (int i = 0; i < volumes.Length; i++)
            {
                Volume volume = volumes[i];
                if (volume != null && string.Equals(volume.gameObject.name, "Global Volume", StringComparison.OrdinalIgnoreCase))
                {
                    globalVolume = volume;
                    return;
                }
            }

            for (int i = 0; i < volumes.Length; i++)
            {
                Volume volume = volumes[i];
                if (volume != null && (volume.sharedProfile != null || volume.profile != null))
                {
                    globalVolume = volume;
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the profile the UI should edit, or null. Fast path: the volume still uses the
        /// copy. Otherwise the source is sharedProfile, else profile. With cloning off, the source
        /// is edited directly and recorded as both runtime and source. With cloning on, a new or
        /// changed source is copied, named with "_Runtime", marked DontSave and set as the volume's
        /// sharedProfile, and the text cache is cleared.
        /// </summary>
        private VolumeProfile EnsureRuntimeGlobalVolumeProfile()
        {
            ResolveGlobalVolumeFallback();
            if (globalVolume == null)
            {
                return null;
            }

            if (cloneGlobalVolumeProfileForRuntime &&
                m_GlobalVolumeRuntimeProfile != null &&
                globalVolume.sharedProfile == m_GlobalVolumeRuntimeProfile)
            {
                return m_GlobalVolumeRuntimeProfile;
            }

            VolumeProfile source = globalVolume.sharedProfile != null ? globalVolume.sharedProfile : globalVolume.profile;
            if (source == null)
            {
                return null;
            }

            if (!cloneGlobalVolumeProfileForRuntime)
            {
                m_GlobalVolumeRuntimeProfile = source;
                m_GlobalVolumeSourceProfile = source;
                return m_GlobalVolumeRuntimeProfile;
            }

            if (m_GlobalVolumeRuntimeProfile == null || m_GlobalVolumeSourceProfile != source)
            {
                ReleaseRuntimeGlobalVolumeProfile();
                m_GlobalVolumeSourceProfile = source;
                m_GlobalVolumeRuntimeProfile = Instantiate(source);
                m_GlobalVolumeRuntimeProfile.name = source.name + "_Runtime";
                m_GlobalVolumeRuntimeProfile.hideFlags = HideFlags.DontSave;
                globalVolume.sharedProfile = m_GlobalVolumeRuntimeProfile;
                m_GlobalVolumeFloatText.Clear();
            }

            return m_GlobalVolumeRuntimeProfile;
        }

        /// <summary>
        /// Releasing puts the source profile back on the volume, so the following Ensure call makes
        /// a fresh copy and runtime edits are dropped.
        /// </summary>
        private void ResetRuntimeGlobalVolumeProfile()
        {
            ReleaseRuntimeGlobalVolumeProfile();
            m_GlobalVolumeFloatText.Clear();
            EnsureRuntimeGlobalVolumeProfile();
        }

        /// <summary>
        /// Restores the source only if the volume still points at the copy, so a profile assigned
        /// elsewhere is not overwritten. The copy is destroyed only when it differs from the
        /// source, which keeps non-clone mode from destroying the real profile.
        /// </summary>
        private void ReleaseRuntimeGlobalVolumeProfile()
        {
            if (globalVolume != null &&
                m_GlobalVolumeRuntimeProfile != null &&
                m_GlobalVolumeRuntimeProfile != m_GlobalVolumeSourceProfile &&
                globalVolume.sharedProfile == m_GlobalVolumeRuntimeProfile)
            {
                globalVolume.sharedProfile = m_GlobalVolumeSourceProfile;
            }

            if (m_GlobalVolumeRuntimeProfile != null &&
                m_GlobalVolumeRuntimeProfile != m_GlobalVolumeSourceProfile)
            {
                if (Application.isPlaying)
                {
                    Destroy(m_GlobalVolumeRuntimeProfile);
                }
                else
                {
                    DestroyImmediate(m_GlobalVolumeRuntimeProfile);
                }
            }

            m_GlobalVolumeRuntimeProfile = null;
            m_GlobalVolumeSourceProfile = null;
        }

        /// <summary>
        /// Sets both the GameObject and the component state; on enable, a weight of about 0 is
        /// raised to 1 so turning the volume on has a visible effect.
        /// </summary>
        private void SetGlobalVolumeEnabled(bool enabled)
        {
            if (globalVolume == null)
            {
                return;
            }

            if (globalVolume.gameObject.activeSelf != enabled)
            {
                globalVolume.gameObject.SetActive(enabled);
            }

            globalVolume.enabled = enabled;
            if (enabled && Mathf.Approximately(globalVolume.weight, 0f))
            {
                globalVolume.weight = 1f;
            }
        }

        /// <summary>
        /// Null-tolerant wrapper around VolumeProfile.TryGet; for a null profile it returns false
        /// with a null component.
        /// </summary>
        private static bool TryGetVolumeComponent<T>(VolumeProfile profile, out T component) where T : VolumeComponent
        {
            component = null;
            return profile != null && profile.TryGet(out component);
        }
    }
}
