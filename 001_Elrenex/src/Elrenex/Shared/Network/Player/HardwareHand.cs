/*
 * Represents one physical XR controller. It reads trigger and grip into xrControllerCommand
 * through a small dead band, and it raises OnHoldingUI when the trigger is held on the delete
 * button. It also plays haptics and a hover sound when its ray interactor hovers tagged UI.
 * Haptics go to the first XR input device matching the hand's side, found lazily through Device.
 * Each hand registers itself with the injected HapticManager in Awake and unregisters in
 * OnDisable, which lets the manager address hands by side.
 */
using Fusion.XR.Shared.Rig;
using Microsoft.IdentityModel.Logging;
using Elrenex._App.Features.CLIENT.Render;
using Elrenex.Core.Ioc;
using Elrenex.Core.Settings;
using Elrenex.Core.Settings.Sound;
using Elrenex.Shared.Network.Player.HandInteraction;
using Elrenex.Shared.Network.Player.Input;
using TORREBEX.UI.Management;
using RENLELOR.Features.Notification;
using TMPro;
using Unity.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.UI;
using VContainer;
using static Elrenex.Core.Settings.AccessibilitySettings;
using InputDevice = UnityEngine.XR.InputDevice;

namespace Elrenex.Shared.Network.Player;

[Injectable(Scope.CLIENT_ROOT)]
public class HardwareHand : MonoBehaviour
{
    public RigPart side;
    public bool isGrabbing;
    public Grabber grabber;
    public IHandRepresentation? localHandRepresentation;

    private InputDevice? _device;
    private bool supportImpulse;
    /// <summary>
    /// A change in trigger or grip at or below this amount is ignored, so readings only update when
    /// they move by more than 0.02.
    /// </summary>
    private const float GRIP_THRESHOLD = 0.02f;
    
    [SerializeField]
    private InputActionProperty trigger;

    [SerializeField]
    private InputActionProperty grip;

    [SerializeField]
    private ScreenManager screenManager;
    
    private float _triggerHoldTimer = 0f;
    /// <summary>
    /// Makes OnHoldingUI fire once per continuous hold; it is reset when the trigger falls to 0.5
    /// or below.
    /// </summary>
    private bool _isTriggerHoldingInvoked = false;
    /// <summary>
    /// Name of the last UI object the ray hovered; the hold check in Update compares it with
    /// Btn_Delete.
    /// </summary>
    private string _nameUISelected;
    public event System.Action OnHoldingUI;

    [ReadOnly]
    public XRControllerCommand xrControllerCommand;

    private void Awake()
    {
        if (rayInteractor != null)
        {
            rayInteractor.uiHoverEntered.AddListener(OnUIHoverEntered);
        }
        else LogHelper.LogWarning("[HapticManager] Left XRRayInteractor is not assigned!");
        _hapticManager.RegisterHand(this);
    }

    private void OnDisable()
    {
        _hapticManager.UnregisterHand(this);
    }

    [Header("Controllers")]
    public XRBaseController xRBaseController;

    [Header("Ray Interactors")]
    public XRRayInteractor rayInteractor;

    [SerializeField]
    private float _amplitude;
    [SerializeField]
    float _duration = 0.015f;
    
    private void OnUIHoverEntered(UIHoverEventArgs arg0)
    {
        _nameUISelected = arg0.uiObject.name;
        // The tag decides whether haptics run and also sets _amplitude for the impulse below. For
        // untagged or unknown objects nothing further happens, not even the hover sound.
        if (!IsHapticActive(arg0.uiObject.tag, _globalSettingsManager.GetAccessibilitySettings())) return;
        
        SendHapticImpulse(_amplitude, _duration);
        
        // The sound only plays for UIHoverable; the UI tag gets haptics alone.
        if (arg0.uiObject != null && arg0.uiObject.CompareTag("UIHoverable"))
        {
            _renderSoundController.PlaySoundUI(UISoundType.ButtonHover, AudioMixerType.SFX_UI);
        }
        Debug.Log($"OnUIHoverEntered: {arg0.uiObject.tag} - Amplitude: {_amplitude}");
    }

    /// <summary>
    /// Side effects: it sets _amplitude from the matching intensity setting, and for
    /// NotificationHaptic it invokes the notification screen's hover event even when those haptics
    /// are disabled.
    /// </summary>
    private bool IsHapticActive(string tag, AccessibilitySettings accessibilitySettings)
    {
        switch (tag)
        {
            case "UI" or "UIHoverable":
                _amplitude = accessibilitySettings.UIHapticIntensity;
                return accessibilitySettings.UIHapticEnabled;
            case "GameEvent":
                _amplitude = accessibilitySettings.GameEventsHapticIntensity;
                return accessibilitySettings.GameEventsHapticEnabled;
            case "AvatarInteraction":
                _amplitude = accessibilitySettings.AvatarInteractionHapticIntensity;
                return accessibilitySettings.AvatarInteractionHapticEnabled;
            case "Interaction":
                _amplitude = accessibilitySettings.InteractionsHapticIntensity;
                return accessibilitySettings.InteractionsHapticEnabled;
            case "NotificationHaptic":
                _screenManager.GetScreen<NotificationScreen>().OnHoverButtonNotification.Invoke();
                _amplitude = accessibilitySettings.NotificationHapticIntensity;
                return accessibilitySettings.NotificationHapticEnabled;
            default:
                return false;
        }
    }
    
    private float lastGripValue;
    private float lastTriggerValue;
    private void Update()
    {
        var triggerValue = trigger.action.ReadValue<float>();
        var gripValue = grip.action.ReadValue<float>();
        // For example, with a last value of 0.50 a new reading of 0.51 keeps 0.50, while 0.53
        // replaces it.
        if (Mathf.Abs(lastGripValue - gripValue) > GRIP_THRESHOLD)
        {
            lastGripValue = gripValue;
        }
        if (Mathf.Abs(lastTriggerValue - triggerValue) > GRIP_THRESHOLD)
        {
            lastTriggerValue = triggerValue;
        }
        xrControllerCommand.gripValue = lastGripValue;
        xrControllerCommand.triggerValue = lastTriggerValue;
        
        // A trigger above 0.5 counts as held, and the timer grows by deltaTime each frame.
        if (xrControllerCommand.triggerValue > 0.5f)
        {
            _triggerHoldTimer += Time.deltaTime;
            // After one second of holding, with Btn_Delete as the last hovered UI name, the event
            // fires once.
            if (_triggerHoldTimer >= 1f && !_isTriggerHoldingInvoked 
                                        && !string.IsNullOrEmpty(_nameUISelected) && _nameUISelected == "Btn_Delete")
            {
                _isTriggerHoldingInvoked = true;
                OnHoldingUI?.Invoke();
            }
        }
        else
        {
            _triggerHoldTimer = 0f;
            _isTriggerHoldingInvoked = false;
        }
    }

    public InputDevice? Device
    {
        get
        {
            // The lookup runs again on each access until a device is found; after that the first
            // match is cached.
            if (_device == null)
            {
                var handCharacteristics = side == RigPart.LeftController
                    ? InputDeviceCharacteristics.Left
                    : InputDeviceCharacteristics.Right;
                var characteristics = InputDeviceCharacteristics.TrackedDevice |
                                      InputDeviceCharacteristics.Controller | handCharacteristics;

                var devices = new System.Collections.Generic.List<InputDevice>();
                InputDevices.GetDevicesWithCharacteristics(characteristics, devices);

                if (devices.Count > 0)
                {
                    var d = devices[0];
                    _device = d;

                    // supportImpulse stays false unless the device reports capabilities, and it
                    // gates only SendHapticBuffer.
                    if (d.TryGetHapticCapabilities(out var capabilities))
                    {
                        supportImpulse = capabilities.supportsImpulse;
                    }
                }
            }

            return _device;
        }
    }

    private void OnDestroy()
    {
        if (rayInteractor != null)
            rayInteractor.uiHoverEntered.RemoveListener(OnUIHoverEntered);
    }

    [Inject]
    protected RenderSoundController _renderSoundController;
    
    [Inject]
    protected ScreenManager _screenManager;
    
    [Inject]
    private GlobalSettingsManager _globalSettingsManager;
    
    [Inject]
    private HapticManager _hapticManager;

    public void SendHapticImpulse(float amplitude, float duration = 0.015f, uint channel = 0)
    {
        // Does nothing while no matching device is connected.
        if (Device != null)
        {
            Device.Value.SendHapticImpulse(channel, amplitude, duration);
        }
    }

    public void SendHapticBuffer(byte[] buffer, uint channel = 0)
    {
        if (Device != null)
        {
            var device = (InputDevice)Device;
            if (supportImpulse)
            {
                device.SendHapticBuffer(channel, buffer);
            }
        }
    }
}
