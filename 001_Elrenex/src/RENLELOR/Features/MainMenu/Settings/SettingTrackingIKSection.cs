/*
 * Binds the avatar height slider, plus a VR-mode dropdown and a calibration button on VR, to the
 * TrackingIKSettings from GlobalSettingsManager. Awake resolves and subscribes to the settings and
 * detects the platform. Start fills and wires the controls, then adjusts the platform-specific UI
 * in a coroutine, and the subscription refreshes the controls whenever the settings change. On VR,
 * moving the height slider also moves the main menu screen to the camera's height, and the
 * calibration button opens a measure-height popup whose result is written to the same Height
 * setting.
 */
using System;
using System.Collections;
using System.Threading.Tasks;

using TORREBEX.UI.Components;
using TORREBEX.UI.Management;

using RENLELOR.Features.MainMenu.Profiles;
using RENLELOR.Handler;

using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Core.Settings;
using Elrenex.Shared.Network.Player;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

using VContainer;

namespace RENLELOR.Features.MainMenu.Settings
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class SettingTrackingIKSection : SettingSection
    {
        /// <summary>
        /// Header texts, chosen by platform in ApplyPlatformUI.
        /// </summary>
        private const string HEADER_DESKTOP = "Avatar Height (cm)";
        private const string HEADER_VR = "Calibration";

        [Header("Tracking & IK UI Components")]
        [SerializeField] private TrackingIKSettings.VRMode vrMode;
        private TrackingIKSettings _trackingIKSettings;
        /// <summary>
        /// The popup being shown and the two handlers attached to it. They are kept in fields so
        /// the same delegate instances can be removed when the popup closes.
        /// </summary>
        private MeasureHeightSettingPopup _activeConfirmPopup;
        private Action<bool> _currentConfirmHandler;
        private Action<float> _currentCompleteHandler;
        /// <summary>
        /// Set in Awake, and checked before every VR-only step.
        /// </summary>
        private bool _isVR;

        [Header("Platform Header")]
        [SerializeField] private TextMeshProUGUI headerText;

        [Header("Shared UI (Desktop + VR)")]
        [SerializeField] private Slider sliderHeight;
        [SerializeField] private TextMeshProUGUI txtHeight;

        [Header("VR-Only UI")]
        [SerializeField] private Button calibrationButton;
        [SerializeField] private TMP_Dropdown vrModeDropdown;
        [SerializeField] private GameObject _gameObjectVRMode;

        [Inject] private GlobalSettingsManager _globalSettingsManager;
        [Inject] private PopupManager _popupManager;
        [Inject] private WindowManager _windowManager;
        [Inject] private ScreenManager _screenManager;

        /// <summary>
        /// Looked up on the first height change in VR and reused afterwards.
        /// </summary>
        private MainMenuScreen mainMenuScreen;


        private void Awake()
        {
            // Returns early if the manager or its tracking settings are missing, which leaves
            // _isVR false and nothing subscribed.
            if (_globalSettingsManager == null)
            {
                LogHelper.LogError("GlobalSettingsManager is not assigned in SettingTrackingIKSheet.");
                return;
            }
            _trackingIKSettings = _globalSettingsManager.GetTrackingIKSettings();
            if (_trackingIKSettings == null)
            {
                LogHelper.LogError("TrackingIKSettings is null in GlobalSettingsManager.");
                return;
            }

            _isVR = PlayerPlatformDetector.IsVR();
            _trackingIKSettings.Subscribe(OnTrackingIKSettingsChanged);

            if (_isVR)
            {
                calibrationButton.onClick.AddListener(() =>
                {
                    ShowConfirmPopup(async () =>
                    {
                    });
                });
            }
        }

        private void Start()
        {
            InitializeUIComponents();
            StartCoroutine(ApplyPlatformUI());
        }

        private void OnDestroy()
        {
            if (_trackingIKSettings != null)
            {
                _trackingIKSettings.Unsubscribe(OnTrackingIKSettingsChanged);
            }
        }

        /// <summary>
        /// Sets the header immediately, then waits until the end of the frame before showing or
        /// hiding the VR-only objects.
        /// </summary>
        private IEnumerator ApplyPlatformUI()
        {
            if (headerText != null)
            {
                headerText.text = _isVR ? HEADER_VR : HEADER_DESKTOP;
            }

            yield return new WaitForEndOfFrame();
            if (calibrationButton != null)
            {
                calibrationButton.gameObject.SetActive(_isVR);
            }
            if (_gameObjectVRMode != null)
            {
                _gameObjectVRMode.gameObject.SetActive(_isVR);
            }
        }

        private void InitializeUIComponents()
        {
            UpdateUIFromSettings();

            if (sliderHeight != null) // Setting Slider
            {
                if (_isVR) SetupHapticFeedback(sliderHeight.gameObject);

                // The value set earlier by UpdateUIFromSettings was clamped to whatever range the
                // slider had at that moment, so it is assigned again once the range is 1.2 to 2.2.
                // The listener is added after these assignments so they are not written back.
                sliderHeight.minValue = 1.2f;
                sliderHeight.maxValue = 2.2f;
                sliderHeight.value = _trackingIKSettings.Height;
                // Height is kept in meters and shown in whole centimeters, truncated: 1.756
                // becomes 175.6, shown as 175.
                txtHeight.text = $"{(int)(_trackingIKSettings.Height * 100f)}";

                sliderHeight.onValueChanged.AddListener(value =>
                {
                    _trackingIKSettings.Height = value;
                    txtHeight.text = $"{(int)(_trackingIKSettings.Height * 100f)}";

                    if (_isVR)
                    {
                        //update menu view height
                        OnChangeMenuView();
                    }
                });
            }

            if (_isVR && vrModeDropdown != null) // Setting Dropdown
            {
                SetupHapticFeedback(vrModeDropdown.gameObject);

                // Options are rebuilt from the enum. The index and VRMode are converted by plain
                // casts, so the option order from Enum.GetValues must match the enum's numeric
                // values.
                vrModeDropdown.options.Clear();
                foreach (TrackingIKSettings.VRMode trackingMode in Enum.GetValues(typeof(TrackingIKSettings.VRMode)))
                {
                    vrModeDropdown.options.Add(new TMP_Dropdown.OptionData(trackingMode.ToString()));
                }
                vrModeDropdown.value = (int)_trackingIKSettings.CurrentVRMode;

                vrModeDropdown.onValueChanged.AddListener(index =>
                {
                    _trackingIKSettings.CurrentVRMode = (TrackingIKSettings.VRMode)index;
                });
            }
        }

        /// <summary>
        /// Reuses an existing haptic component or adds one. It then sets a half-intensity pulse on
        /// hover and a full-intensity pulse on select.
        /// </summary>
        private void SetupHapticFeedback(GameObject targetGameObject)
        {
            if (targetGameObject == null) return;

            XRUIHapticFeedback hapticFeedback = targetGameObject.GetComponent<XRUIHapticFeedback>();
            if (hapticFeedback == null)
            {
                hapticFeedback = targetGameObject.AddComponent<XRUIHapticFeedback>();
            }

            hapticFeedback.OnHoverEnter = new HapticSettings { active = true, intensity = 0.5f };
            hapticFeedback.OnSelectEnter = new HapticSettings { active = true, intensity = 1f };
        }

        /// <summary>
        /// Only assigns stored values to the controls, and runs both from InitializeUIComponents
        /// and on every settings change.
        /// </summary>
        private void UpdateUIFromSettings()
        {
            if (sliderHeight != null) { sliderHeight.value = _trackingIKSettings.Height; }
            if (txtHeight != null) { txtHeight.text = $"{(int)(_trackingIKSettings.Height * 100)}"; }

            if (_isVR && vrModeDropdown != null) { vrModeDropdown.value = (int)_trackingIKSettings.CurrentVRMode; }
        }

        private void OnTrackingIKSettingsChanged(TrackingIKSettings settings)
        {
            UpdateUIFromSettings();
        }

        /// <summary>
        /// Shows the measure-height popup under the center window and attaches two handlers.
        /// Completion writes the measured height into the settings. Cancel runs onConfirmAction
        /// only when its argument is true. Each handler detaches itself from the popup, clears the
        /// popup reference and hides the popup.
        /// </summary>
        private async void ShowConfirmPopup(Func<Task> onConfirmAction)
        {
            try
            {
                var config = new PopupConfig();

                _activeConfirmPopup = await _popupManager.Show<MeasureHeightSettingPopup>(_windowManager.GetWindow<CenterWindow>().transform, false, config);

                _currentCompleteHandler = async (height) =>
                {
                    if (_activeConfirmPopup != null)
                    {
                        _trackingIKSettings.Height = height;

                        _activeConfirmPopup.OnActionComplete -= _currentCompleteHandler;
                        _activeConfirmPopup = null;
                    }
                    await _popupManager.Hide<MeasureHeightSettingPopup>();
                    _currentCompleteHandler = null;
                };
                _currentConfirmHandler = async (isConfirm) =>
                {
                    if (_activeConfirmPopup != null)
                    {
                        _activeConfirmPopup.OnActionCancel -= _currentConfirmHandler;
                        _activeConfirmPopup = null;
                    }
                    await _popupManager.Hide<MeasureHeightSettingPopup>();
                    _currentConfirmHandler = null;

                    if (!isConfirm)
                    {
                        return;
                    }

                    try
                    {
                        // Errors thrown by the confirm action are logged and not rethrown.
                        await onConfirmAction();
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError("Error in confirm action: " + ex.Message);
                    }
                };

                _activeConfirmPopup.OnActionComplete += _currentCompleteHandler;
                _activeConfirmPopup.OnActionCancel += _currentConfirmHandler;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Keeps the screen's x and z and sets its y 0.15 above the main camera; a camera at 1.60
        /// puts the menu at 1.75.
        /// </summary>
        private void OnChangeMenuView()
        {
            if (mainMenuScreen == null)
            {
                mainMenuScreen = _screenManager.GetScreen<MainMenuScreen>();
            }

            if (Camera.main != null)
            {
                mainMenuScreen.transform.position = new Vector3(mainMenuScreen.transform.position.x, Camera.main.transform.position.y + 0.15f, mainMenuScreen.transform.position.z);
            }
        }

        /// <summary>
        /// Left empty, because this section works through its Unity callbacks.
        /// </summary>
        public override void Setup()
        {
        }
    }
}
