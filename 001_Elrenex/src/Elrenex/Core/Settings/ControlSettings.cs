/*
 * Holds input preferences in private fields serialized by both Unity and Json.NET, with properties
 * that write through SettingsBase's Set.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Elrenex.Core.Settings
{
    /// <summary>
    /// The user's controller, keyboard, mouse and gamepad layouts, mouse look and teleport.
    /// </summary>
    public class ControlSettings : SettingsBase<ControlSettings>
    {
        /// <summary>
        /// The four mode enums start at their zero member, whichever that is in ControllerMode,
        /// KeyboardMode, MouseMode and GamepadMode.
        /// </summary>
        [SerializeField, JsonProperty] private ControllerMode _controllerMode;
        [SerializeField, JsonProperty] private KeyboardMode _keyboardMode;
        [SerializeField, JsonProperty] private MouseMode _mouseMode;
        [SerializeField, JsonProperty] private GamepadMode _gamepadMode;
        /// <summary>
        /// Sensitivity defaults to 1f and inverted look to off; neither is range-checked in this
        /// class.
        /// </summary>
        [SerializeField, JsonProperty] private float _mouseSensitivity = 1f;
        [SerializeField, JsonProperty] private bool _invertMouseLook;
        [SerializeField, JsonProperty] private bool _enableTeleport = true;

        public ControllerMode ControllerMode { get => _controllerMode; set => Set(ref _controllerMode, value); }
        public KeyboardMode KeyboardMode { get => _keyboardMode; set => Set(ref _keyboardMode, value); }
        public MouseMode MouseMode { get => _mouseMode; set => Set(ref _mouseMode, value); }
        public GamepadMode GamepadMode { get => _gamepadMode; set => Set(ref _gamepadMode, value); }
        public float MouseSensitivity { get => _mouseSensitivity; set => Set(ref _mouseSensitivity, value); }
        public bool InvertMouseLook { get => _invertMouseLook; set => Set(ref _invertMouseLook, value); }
        public bool EnableTeleport { get => _enableTeleport; set => Set(ref _enableTeleport, value); }
    }
}
