using UnityEngine;

namespace Elrenex.Core.Settings.Skybox
{
    /// <summary>
    /// Skybox material of the current scene.
    /// </summary>
    public class SkyboxSettings : SettingsBase<SkyboxSettings>
    {
        [SerializeField] private Material _material;

        public Material Material { get => _material; set => Set(ref _material, value); }

        /// <summary>
        /// Puts the material on the scene and tells the subscribers.
        /// </summary>
        public void ApplySettings()
        {
            RenderSettings.skybox = _material;
            NotifyChanged();
        }
    }
}
