/*
 * Keeps one instance of each settings asset for the client, reached through the static Instance.
 * Awake replaces any unassigned asset with a runtime instance and stores JSON snapshots of light,
 * post-processing and the nine user settings; ResetToDefault and the UnRegister methods later
 * populate those snapshots back. Venue values arrive through the Update methods, which copy into
 * the owned asset so subscribers keep the same object. User settings are written and read per user
 * id through UserSettingsIO, and graphic changes reach the screen only while this component is
 * enabled.
 */
using System;
using System.Collections.Generic;
using Elrenex._App.Core.Settings.PostProcessing;
using Elrenex.Core.Log;
using Elrenex.Core.Settings.Avatar;
using Elrenex.Core.Settings.Fog;
using Elrenex.Core.Settings.Light;
using Elrenex.Core.Settings.Skybox;
using Elrenex.Core.Settings.Sound;
using Elrenex.Core.Settings.Time;
using Newtonsoft.Json;
using UnityEngine;

namespace Elrenex.Core.Settings
{
    /// <summary>
    /// Holds every settings asset of the client. The venue's light, post-processing, fog, time and
    /// skybox come from the environment and are copied in by the Update methods; the user's own
    /// settings (sound, environment, control, tracking, accessibility, avatar, graphics,
    /// notification, location) are saved and loaded per user id.
    /// </summary>
    public class GlobalSettingsManager : MonoBehaviour
    {
        /// <summary>
        /// PlayerPrefs key of the current user id; SaveSettingsForCurrentUser treats a missing
        /// entry the same as no user.
        /// </summary>
        private const string CurrentUserIdKey = "userId";

        /// <summary>
        /// Awake sets this to the newest instance, and OnDestroy clears it only while it still
        /// points at this one, so destroying an older instance leaves a newer one in place.
        /// </summary>
        public static GlobalSettingsManager Instance { get; private set; }

        /// <summary>
        /// Any of these left empty in the inspector is replaced in Awake, so none is null once
        /// Awake has run.
        /// </summary>
        [SerializeField] private LightSettings _lightSettings;
        [SerializeField] private PostProcessingSettings _postProcessingSettings;
        [SerializeField] private FogSettings _fogSettings;
        [SerializeField] private TimeSettings _timeSettings;
        [SerializeField] private SkyboxSettings _skyboxSettings;
        [SerializeField] private SoundSettings _soundSettings;
        [SerializeField] private EnvironmentSettings _environmentSettings;
        [SerializeField] private ControlSettings _controlSettings;
        [SerializeField] private TrackingIKSettings _trackingIKSettings;
        [SerializeField] private AccessibilitySettings _accessibilitySettings;
        [SerializeField] private AvatarSettings _avatarSettings;
        [SerializeField] private GraphicSettings _graphicSettings;
        [SerializeField] private NotificationSettings _notificationSettings;
        [SerializeField] private LocationSettings _locationSettings;

        /// <summary>The values each asset had at start, for ResetToDefault and the contributions.</summary>
        private readonly Dictionary<string, string> _defaults = new();

        private void Awake()
        {
            Instance = this;
            _lightSettings = OrCreate(_lightSettings);
            _postProcessingSettings = OrCreate(_postProcessingSettings);
            _fogSettings = OrCreate(_fogSettings);
            _timeSettings = OrCreate(_timeSettings);
            _skyboxSettings = OrCreate(_skyboxSettings);
            _soundSettings = OrCreate(_soundSettings);
            _environmentSettings = OrCreate(_environmentSettings);
            _controlSettings = OrCreate(_controlSettings);
            _trackingIKSettings = OrCreate(_trackingIKSettings);
            _accessibilitySettings = OrCreate(_accessibilitySettings);
            _avatarSettings = OrCreate(_avatarSettings);
            _graphicSettings = OrCreate(_graphicSettings);
            _notificationSettings = OrCreate(_notificationSettings);
            _locationSettings = OrCreate(_locationSettings);

            // Snapshots are taken after OrCreate, so each holds the values the asset really
            // started with: either the inspector asset's values or a fresh instance's field
            // initializers. Fog, time and skybox get no snapshot.
            _defaults[nameof(LightSettings)] = JsonConvert.SerializeObject(_lightSettings);
            _defaults[nameof(PostProcessingSettings)] = JsonConvert.SerializeObject(_postProcessingSettings);
            // Keys are the type names, the same ones UserSettings yields and ResetToDefault looks
            // up, so each key must stay unique.
            foreach (var (name, settings) in UserSettings())
                _defaults[name] = JsonConvert.SerializeObject(settings);
        }

        private void OnEnable()
        {
            // Unity runs Awake before OnEnable, so _graphicSettings is already filled here.
            // Graphic changes notified while the component is disabled are not applied until a
            // later notification arrives.
            _graphicSettings.Subscribe(ApplyGraphicSettings);
        }

        private void OnDisable()
        {
            _graphicSettings.Unsubscribe(ApplyGraphicSettings);
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        /// <summary>
        /// Puts the user's display mode, resolution, anti-aliasing and frame rate on the screen;
        /// VSync wins over the frame-rate limit.
        /// </summary>
        private static void ApplyGraphicSettings(GraphicSettings settings)
        {
            // Width, height and mode are passed through unchecked; the asset's defaults give 1920
            // by 1080 in a full-screen window.
            Screen.SetResolution(settings.ResolutionWidth, settings.ResolutionHeight, settings.FullScreenMode);
            // The enum's integer value is used as a power of two: a value of 2 gives 1 << 2 = 4
            // samples, and Disable gives 0.
            QualitySettings.antiAliasing = settings.AntiAliasing == AntiAliasingLevel.Disable ? 0 : 1 << (int)settings.AntiAliasing;
            QualitySettings.vSyncCount = settings.VSync ? 1 : 0;
            // With VSync on, vSyncCount 1 governs the rate and the target is set to -1. With VSync
            // off, FPSLimit is passed through as it is, so a negative limit reaches Unity
            // unchanged.
            Application.targetFrameRate = settings.VSync ? -1 : settings.FPSLimit;
        }

        private static T OrCreate<T>(T settings) where T : ScriptableObject
        {
            // Unity's overloaded != treats a destroyed reference as missing too, so a destroyed
            // asset is also replaced by a new instance.
            return settings != null ? settings : ScriptableObject.CreateInstance<T>();
        }

        /// <summary>
        /// The settings that belong to the user and are stored per user id.
        /// </summary>
        private IEnumerable<(string name, ScriptableObject settings)> UserSettings()
        {
            // These names set both the snapshot keys and the names the files are saved under, so
            // renaming a type orphans earlier saves. A new user setting must be added here and to
            // NotifyUserSettingsChanged.
            yield return (nameof(SoundSettings), _soundSettings);
            yield return (nameof(EnvironmentSettings), _environmentSettings);
            yield return (nameof(ControlSettings), _controlSettings);
            yield return (nameof(TrackingIKSettings), _trackingIKSettings);
            yield return (nameof(AccessibilitySettings), _accessibilitySettings);
            yield return (nameof(AvatarSettings), _avatarSettings);
            yield return (nameof(GraphicSettings), _graphicSettings);
            yield return (nameof(NotificationSettings), _notificationSettings);
            yield return (nameof(LocationSettings), _locationSettings);
        }

        #region Getters

        /// <summary>
        /// Each getter returns the shared instance made in Awake; a change made through it is seen
        /// by every other holder of that instance.
        /// </summary>
        public LightSettings GetLightSettings() => _lightSettings;
        public PostProcessingSettings GetPostProcessingSettings() => _postProcessingSettings;
        public TimeSettings GetTimeSettings() => _timeSettings;
        public SkyboxSettings GetSkyboxSettings() => _skyboxSettings;
        public SoundSettings GetSoundSettings() => _soundSettings;
        public EnvironmentSettings GetEnvironmentSettings() => _environmentSettings;
        public ControlSettings GetControlSettings() => _controlSettings;
        public TrackingIKSettings GetTrackingIKSettings() => _trackingIKSettings;
        public AccessibilitySettings GetAccessibilitySettings() => _accessibilitySettings;
        public AvatarSettings GetAvatarSettings() => _avatarSettings;
        public GraphicSettings GetGraphicSettings() => _graphicSettings;
        public NotificationSettings GetNotificationSettings() => _notificationSettings;
        public LocationSettings GetLocationSettings() => _locationSettings;

        #endregion

        #region Venue settings

        /// <summary>
        /// The values are copied, because callers may destroy the object they hand in; the
        /// subscribers are told even when nothing changed, so they apply the values again.
        /// </summary>
        public void UpdateLightSetting(LightSettings lightSettings) => CopyAndNotify(lightSettings, _lightSettings);

        /// <summary>
        /// Works like UpdateLightSetting: the values are copied in, and subscribers are notified
        /// even when the source is null.
        /// </summary>
        public void UpdatePostProcessingSetting(PostProcessingSettings postProcessingSettings) =>
            CopyAndNotify(postProcessingSettings, _postProcessingSettings);

        /// <summary>
        /// Same copy-and-notify path as UpdateLightSetting, into the fog asset this manager owns.
        /// </summary>
        public void UpdateFogSetting(FogSettings fogSettings) => CopyAndNotify(fogSettings, _fogSettings);

        /// <summary>
        /// Same copy-and-notify path, into the time asset.
        /// </summary>
        public void UpdateTimeSettings(TimeSettings timeSettings) => CopyAndNotify(timeSettings, _timeSettings);

        public void UpdateSkyboxSetting(Material material)
        {
            // Only assigns the material, with no copy and no NotifyChanged here; whether skybox
            // subscribers hear of it depends on the Material setter.
            _skyboxSettings.Material = material;
        }

        /// <summary>
        /// Copies by serializing the source and populating the target, so only members Json.NET
        /// serializes are copied, and the target stays the object that subscribers hold.
        /// </summary>
        private static void CopyAndNotify<T>(T source, T target) where T : SettingsBase<T>
        {
            // A null or destroyed source, or the target itself, skips the copy, but the notify
            // below still runs; for example, UpdateFogSetting(null) re-sends the current fog
            // values.
            if (source != null && !ReferenceEquals(source, target))
                JsonConvert.PopulateObject(JsonConvert.SerializeObject(source), target);
            target.NotifyChanged();
        }

        /// <summary>
        /// Takes the light back to its values from before any environment contributed to it.
        /// </summary>
        public void UnRegisterAllLightContributions() =>
            JsonConvert.PopulateObject(_defaults[nameof(LightSettings)], _lightSettings);

        /// <summary>
        /// Restores the Awake snapshot in place. Unlike CopyAndNotify it calls no NotifyChanged,
        /// and the same holds for the light variant above.
        /// </summary>
        public void UnRegisterAllPostProcessingContributions() =>
            JsonConvert.PopulateObject(_defaults[nameof(PostProcessingSettings)], _postProcessingSettings);

        /// <summary>
        /// Each pair forwards to the asset's own Subscribe and Unsubscribe. Because Awake fixes
        /// these instances, a callback stays tied to the same object for this component's lifetime.
        /// </summary>
        public void SubscribeLightSettingsOnChanged(Action<LightSettings> callback) => _lightSettings.Subscribe(callback);
        public void UnsubscribeLightSettingsOnChanged(Action<LightSettings> callback) => _lightSettings.Unsubscribe(callback);
        public void SubscribePostProcessingOnChanged(Action<PostProcessingSettings> callback) => _postProcessingSettings.Subscribe(callback);
        public void UnsubscribePostProcessingOnChanged(Action<PostProcessingSettings> callback) => _postProcessingSettings.Unsubscribe(callback);
        public void SubscribeFogSettingsOnChanged(Action<FogSettings> callback) => _fogSettings.Subscribe(callback);
        public void UnsubscribeFogSettingsOnChanged(Action<FogSettings> callback) => _fogSettings.Unsubscribe(callback);
        public void SubscribeTimeOnChanged(Action<TimeSettings> callback) => _timeSettings.Subscribe(callback);
        public void UnsubscribeTimeOnChanged(Action<TimeSettings> callback) => _timeSettings.Unsubscribe(callback);
        public void SubscribeSkyBoxSettingsOnChanged(Action<SkyboxSettings> callback) => _skyboxSettings.Subscribe(callback);
        public void UnsubscribeSkyBoxSettingsOnChanged(Action<SkyboxSettings> callback) => _skyboxSettings.Unsubscribe(callback);
        public void SubscribeSoundSettingsOnChanged(Action<SoundSettings> callback) => _soundSettings.Subscribe(callback);
        public void UnSubscribeSoundSettingsOnChanged(Action<SoundSettings> callback) => _soundSettings.Unsubscribe(callback);

        #endregion

        #region Per-user save and load

        /// <summary>
        /// Saves the user's settings for the user id that ClientDataStorage stored last.
        /// </summary>
        public static void SaveSettingsForCurrentUser()
        {
            // A missing key yields the empty default, which the check below rejects.
            var userId = PlayerPrefs.GetString(CurrentUserIdKey, "");
            // Both checks are needed because this static method can run before any Awake, or after
            // OnDestroy has cleared Instance.
            if (Instance == null || string.IsNullOrEmpty(userId))
            {
                LogHelper.LogWarning("[GlobalSettingsManager] No current user; settings not saved.");
                return;
            }

            Instance.SaveEssentialSettings(userId);
        }

        public void SaveEssentialSettings(string userId)
        {
            // Writes one entry per user setting, named by type and holding the whole asset as
            // JSON; nothing is notified.
            foreach (var (name, settings) in UserSettings())
                UserSettingsIO.Save(userId, name, JsonConvert.SerializeObject(settings));
        }

        /// <summary>
        /// Loads what was stored for this user; a setting with no file keeps its values. The
        /// subscribers of each setting are told.
        /// </summary>
        public void LoadSettings(string userId)
        {
            foreach (var (name, settings) in UserSettings())
            {
                // A setting with no stored entry keeps its current values, not its defaults.
                // PopulateObject overwrites only the members found in the JSON, so an older save
                // without a newer field leaves that field unchanged.
                if (UserSettingsIO.TryLoad(userId, name, out var json))
                    JsonConvert.PopulateObject(json, settings);
            }

            // Notifies only after every setting is loaded, so each subscriber already sees the
            // full loaded state.
            NotifyUserSettingsChanged();
        }

        public void ResetToDefault()
        {
            // Restores the values held at Awake, not the field initializers, unless the asset was
            // created at runtime.
            foreach (var (name, settings) in UserSettings())
                JsonConvert.PopulateObject(_defaults[name], settings);

            NotifyUserSettingsChanged();
        }

        private void NotifyUserSettingsChanged()
        {
            // Notifies in the same order as UserSettings; a subscriber that reads another setting
            // finds it already restored, since all values were set before the first call.
            _soundSettings.NotifyChanged();
            _environmentSettings.NotifyChanged();
            _controlSettings.NotifyChanged();
            _trackingIKSettings.NotifyChanged();
            _accessibilitySettings.NotifyChanged();
            _avatarSettings.NotifyChanged();
            _graphicSettings.NotifyChanged();
            _notificationSettings.NotifyChanged();
            _locationSettings.NotifyChanged();
        }

        #endregion
    }
}
