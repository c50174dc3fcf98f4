/*
 * Drives the main menu's bottom bar: five tab toggles, a search field with a suggestion panel, and
 * an unread-notification badge. Toggle clicks go through OnToggleChanged to the parent
 * MainMenuScreen, while ActivateBottomTab sets toggle visuals without firing events, so the screen
 * can push its state back without a loop. Setup must run before any panel is shown, because it
 * stores the centre window transform that the panels are parented to. Choosing Home opens a
 * confirm popup; confirming hides the menu, shows a loading screen and joins the user home, and
 * cancelling restores the tab that was active before.
 */
using System;
using System.Collections;
using Elrenex._App.Core.Shared.USER_HOME.Scripts;
using Elrenex._App.Features.CLIENT.TORREBEX_KEYBOARD.Scripts;
using Elrenex.Core.Ioc;
using Elrenex.Features.Client.Notifications;
using Elrenex.Features.Client.Runner;
using Elrenex.Shared.DataStorage;
using Elrenex.Shared.Datas;
using TORREBEX.UI;
using TORREBEX.UI.Components;
using TORREBEX.UI.Features.MainMenu;
using RENLELOR.Features.Loading;
using RENLELOR.Features.MainMenu.Settings;
using RENLELOR.Features.Popups;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using CLIENT.RENLELOR_Navigation.MainMenu;
using UnityWeld.Binding;
using UnityEngine.Events;

namespace RENLELOR.Features.MainMenu
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class BottomWindow : Window
    {
        [Header("Reference Toggle")]
        [SerializeField] private Toggle _toggleWallet;
        [SerializeField] private Toggle _toggleStore;
        [SerializeField] private Toggle _toggleNotification;
        [SerializeField] private Toggle _toggleSetting;
        [SerializeField] private Toggle _toggleHome;

        [Header("UI References")]
        [SerializeField] private GameObject _panelSuggestion;
        [SerializeField] private TMP_InputField _inputFieldSearch;
        [SerializeField] private TextMeshProUGUI _notificationCountText;

        [Header("Config Toggle Colors")]
        [SerializeField] private Color _normalToggleColor;
        [SerializeField] private Color _activeToggleColor;

        /// <summary>
        /// Assigned only in Setup; ShowSettingPanel, ShowNotificationPanel and
        /// ShowSearchResultPanel parent their panels here.
        /// </summary>
        private Transform _centreWindowParent;
        [Inject] protected NotificationScheduler _notificationScheduler;
        [Inject] private NotificationDataManager _notificationDataManager;
        [Inject] private ClientDataStorage _clientDataStorage;
        [Inject] private UserHomeLoader _userHomeLoader;
        /// <summary>
        /// Set when the Home toggle turns on, and cleared by either popup answer, so a cancel
        /// restores the previous tab only once.
        /// </summary>
        private bool _pendingRestoreTabAfterHomeCancel;
        /// <summary>
        /// Tab recorded just before Home was toggled on; it is re-selected if the confirm popup is
        /// cancelled.
        /// </summary>
        private MainMenuScreen.MainMenuGlobalTab _globalTabBeforeHomeToggle;
        private ConfirmPopup _activeConfirmPopup;
        /// <summary>
        /// Kept in a field so the lambda can unsubscribe itself from the popup it was attached to.
        /// </summary>
        private Action<bool> _currentConfirmHandler;

        [Inject] private JoinWorldRequester _joinWorldRequester;

        public void ClearAllToggles()
        {
            SetToggleState(_toggleWallet, false);
            SetToggleState(_toggleStore, false);
            SetToggleState(_toggleNotification, false);
            SetToggleState(_toggleSetting, false);
            SetToggleState(_toggleHome, false);
        }

        /// <summary>
        /// Uses SetIsOnWithoutNotify, so OnToggleChanged never runs from here; this lets the menu
        /// set visuals from code without triggering navigation again.
        /// </summary>
        private void SetToggleState(Toggle toggle, bool isOn)
        {
            if (toggle == null) { return; }

            toggle.SetIsOnWithoutNotify(isOn);
            var targetImage = toggle.GetComponent<Image>();
            if (targetImage != null)
            {
                targetImage.color = isOn ? _activeToggleColor : _normalToggleColor;
            }
        }

        /// <summary>
        /// Clears the left window's toggles and this bar's toggles, then lights the one for the
        /// requested tab. Notification and Settings also open their panel in the centre window,
        /// while Wallet, Store and Profile only change the highlight.
        /// </summary>
        public async void ActivateBottomTab(MainMenuScreen.MainMenuGlobalTab tab)
        {
            var leftWindow = await _windowManager.GetWindowAsync<LeftWindow>();
            if (leftWindow != null)
            {
                leftWindow.ClearAllToggles();
            }
            ClearAllToggles();
            switch (tab)
            {
                case MainMenuScreen.MainMenuGlobalTab.Wallet:
                    SelectWalletTab();
                    break;

                case MainMenuScreen.MainMenuGlobalTab.Store:
                    SelectStoreTab();
                    break;

                case MainMenuScreen.MainMenuGlobalTab.Notification:
                    SelectNotificationTab();
                    ShowNotificationPanel();
                    break;

                case MainMenuScreen.MainMenuGlobalTab.Settings:
                    SelectSettingsTab();
                    ShowSettingPanel();
                    break;

                case MainMenuScreen.MainMenuGlobalTab.Profile:
                    SelectProfileTab();
                    break;
            }
        }

        public void SelectWalletTab()
        {
            SetToggleState(_toggleWallet, true);
        }

        public void SelectStoreTab()
        {
            SetToggleState(_toggleStore, true);
        }

        public void SelectNotificationTab()
        {
            SetToggleState(_toggleNotification, true);
        }

        public void SelectSettingsTab()
        {
            SetToggleState(_toggleSetting, true);
        }

        public void SelectProfileTab()
        {
            SetToggleState(_toggleHome, true);
        }

        /// <summary>
        /// Returns the first toggle that is on, checked in the fixed order Wallet, Store,
        /// Notification, Settings, Home; returns null when none is on.
        /// </summary>
        public Toggle GetActiveTab()
        {
            if (_toggleWallet?.isOn == true) return _toggleWallet;
            if (_toggleStore?.isOn == true) return _toggleStore;
            if (_toggleNotification?.isOn == true) return _toggleNotification;
            if (_toggleSetting?.isOn == true) return _toggleSetting;
            if (_toggleHome?.isOn == true) return _toggleHome;
            return null;
        }

        /// <summary>
        /// Turning the toggle on selects the Notification tab. Turning it off leaves for the world
        /// only if Notification is still the current tab, so switching straight to another tab does
        /// not trigger it.
        /// </summary>
        public void OnChangeValueToggleNotification(bool isOn)
        {
            var mms = GetComponentInParent<MainMenuScreen>();

            if (mms == null) return;

            if (isOn)
            {
                mms.SelectGlobalTab(MainMenuScreen.MainMenuGlobalTab.Notification, false);
            }
            else
            {
                if (mms.CurrentGlobalTab == MainMenuScreen.MainMenuGlobalTab.Notification)
                {
                    mms.GoToWorld();
                }
            }
        }

        /// <summary>
        /// Allowing switch-off on the wallet toggle's group lets the bar reach a state where no
        /// toggle is on, which ClearAllToggles and the off branch of OnToggleChanged depend on. A
        /// failure while fetching the unread count is only logged, and the badge keeps its previous
        /// value.
        /// </summary>
        public async void Setup(MainMenuScreen mainMenuScreen)
        {
            if (_toggleWallet != null && _toggleWallet.group != null)
            {
                _toggleWallet.group.allowSwitchOff = true;
            }
            GetCentreWindowParent(mainMenuScreen);

            try
            {
                var count = await _notificationScheduler.GetUnreadNotificationCount();
                UpdateNotificationCount(count);
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[BottomWindow] {ex}");
            }
        }

        /// <summary>
        /// Toggles are cleared before listeners are added, and ClearAllToggles does not notify, so
        /// enabling the window never navigates. The keyboard is subscribed only if its instance
        /// exists at enable time.
        /// </summary>
        private void OnEnable()
        {
            ClearAllToggles();
            RegisterToggleEvents();
            _notificationDataManager.OnNotificationDataChanged += OnNewNotificationReceived;
            if (KeyboardScreen.Instance != null)
            {
                KeyboardScreen.Instance.OnTextSubmitted += OnKeyboardSubmit;
            }
        }

        private void OnDisable()
        {
            _notificationDataManager.OnNotificationDataChanged -= OnNewNotificationReceived;
            if (KeyboardScreen.Instance != null)
            {
                KeyboardScreen.Instance.OnTextSubmitted -= OnKeyboardSubmit;
            }

            // This runs before the listeners are removed, so clearing the search text still
            // reaches the onValueChanged listener.
            DisableKeyboardAndSuggestionPanel();
            UnRegisterToggleEvents();
        }

        private async void OnNewNotificationReceived()
        {
            try
            {
                var count = await _notificationScheduler.GetUnreadNotificationCount();
                UpdateNotificationCount(count);
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[BottomWindow] {ex}");
            }
        }

        /// <summary>
        /// Keyboard submits come from a shared keyboard screen, so the panel is hidden only when
        /// the search field is the active input.
        /// </summary>
        private void OnKeyboardSubmit(object sender, EventArgs e)
        {
            RunCoroutineHidePanelSuggestion();
        }

        private void GetCentreWindowParent(MainMenuScreen mainMenuScreen)
        {
            _centreWindowParent = mainMenuScreen.GetCentreWindow().transform;
        }

        private void RegisterToggleEvents()
        {
            AddToggle(_toggleWallet);
            AddToggle(_toggleStore);
            AddToggle(_toggleNotification);
            AddToggle(_toggleSetting);
            // IsInUserHome also greys out and disables the Home toggle, and while in a home that
            // toggle gets no listener at all.
            if (!IsInUserHome())
            {
                AddToggle(_toggleHome);
            }
            
            if (_inputFieldSearch != null)
            {
                _inputFieldSearch.onValueChanged.AddListener(delegate
                {
                    // The suggestion panel follows the text: it is shown for any non-empty text
                    // and hidden when the text becomes empty.
                    _panelSuggestion.SetActive(!string.IsNullOrEmpty(_inputFieldSearch.text));
                });
                _inputFieldSearch.onSelect.AddListener(delegate
                {
                    _screenManager.ShowKeyboardScreen(_inputFieldSearch, KeyboardScreen.TypeKeyboard.Normal);

                    if (!string.IsNullOrEmpty(_inputFieldSearch.text))
                    {
                        _panelSuggestion.SetActive(true);
                    }
                });
            }
        }

        /// <summary>
        /// Besides returning the flag, this restyles the Home toggle: it becomes non-interactable
        /// and its second child's Image turns gray inside a home, or interactable with a fixed
        /// color elsewhere. The toggle must therefore have at least two children and an Image on
        /// child index 1.
        /// </summary>
        private bool IsInUserHome()
        {
            var isInUserHome = _clientDataStorage.IsInUserHome;
            // Disable Tab Home on BottomWindow
            if (isInUserHome)
            {
                _toggleHome.interactable = !isInUserHome;
                _toggleHome.transform.GetChild(1).GetComponent<Image>().color = Color.gray;
            }
            else
            {
                _toggleHome.interactable = true;
                _toggleHome.transform.GetChild(1).GetComponent<Image>().color = new Color(114f/255f, 165f/255f, 242f/255f, 1f);
            }
            return isInUserHome;
        }

        private void UnRegisterToggleEvents()
        {
            // RemoveAllListeners drops every runtime listener, so the next OnEnable can register
            // again without duplicates.
            _toggleWallet?.onValueChanged.RemoveAllListeners();
            _toggleStore?.onValueChanged.RemoveAllListeners();
            _toggleNotification?.onValueChanged.RemoveAllListeners();
            _toggleSetting?.onValueChanged.RemoveAllListeners();
            _toggleHome?.onValueChanged.RemoveAllListeners();
            
            if (_inputFieldSearch != null)
            {
                _inputFieldSearch.DeactivateInputField();
                _inputFieldSearch.onValueChanged.RemoveAllListeners();
                _inputFieldSearch.onSelect.RemoveAllListeners();
                _inputFieldSearch.onEndEdit.RemoveAllListeners();
            }
        }

        private void RunCoroutineHidePanelSuggestion()
        {
            if (_screenManager._curentInputField == _inputFieldSearch)
            {
                StartCoroutine(HidePanelSuggestion());
            }
        }

        private IEnumerator HidePanelSuggestion()
        {
            // The 0.2 second delay lets the submit finish before the suggestion panel disappears.
            yield return new WaitForSeconds(0.2f);
            _panelSuggestion.SetActive(false);
        }

        private void OnToggleChanged(Toggle changedToggle, bool isOn)
        {
            var mms = GetComponentInParent<MainMenuScreen>();
            if (mms == null)
            {
                return;
            }

            // Maps the toggle to its tab; a toggle that matches none gets the -1 marker, and the
            // method returns without action.
            var tab = changedToggle switch
            {
                var t when t == _toggleWallet => MainMenuScreen.MainMenuGlobalTab.Wallet,
                var t when t == _toggleStore => MainMenuScreen.MainMenuGlobalTab.Store,
                var t when t == _toggleNotification => MainMenuScreen.MainMenuGlobalTab.Notification,
                var t when t == _toggleSetting => MainMenuScreen.MainMenuGlobalTab.Settings,
                var t when t == _toggleHome => MainMenuScreen.MainMenuGlobalTab.Profile,
                _ => (MainMenuScreen.MainMenuGlobalTab)(-1)
            };
            if (tab == (MainMenuScreen.MainMenuGlobalTab)(-1)) return;

            if (isOn)
            {
                // Selecting Home records the current tab and opens the confirm popup; the Profile
                // tab is still selected right away, and the popup answer later decides whether to
                // travel or restore.
                if (changedToggle == _toggleHome)
                {
                    _globalTabBeforeHomeToggle = mms.CurrentGlobalTab;
                    _pendingRestoreTabAfterHomeCancel = true;
                    // Home requires confirmation popup before navigation.
                    OnClickUseWorld();
                }
                mms.SelectGlobalTab(tab, false);
            }
            else
            {
                // When the toggle turns off while another toggle in its group is on, nothing
                // happens. Only when the last toggle of the group goes off is the tab of the
                // toggle just turned off selected.
                var group = changedToggle.group;
                if (group != null && !group.AnyTogglesOn())
                {
                    mms.SelectGlobalTab(tab, false);
                }
            }
        }

        private async void ShowSettingPanel()
        {
            // hideOthers closes other panels under the centre window, so only one centre panel is
            // visible at a time.
            var settingPanel = await _panelManager.Show<SettingPanel>(_centreWindowParent, hideOthers: true);
            settingPanel.Initialize();
        }

        public async void ShowNotificationPanel()
        {
            var notificationPanel = await _panelManager.Show<NotificationPanel>(_centreWindowParent, hideOthers: true);
            notificationPanel.Initialize();
        }

        /// <summary>
        /// Each call subscribes DisableKeyboardAndSuggestionPanel to the controller's close event,
        /// so closing the results also hides the keyboard, clears the search text and hides the
        /// suggestions.
        /// </summary>
        public async void ShowSearchResultPanel(string keyword, TORREBEX.UI.Features.MainMenu.SearchType searchType)
        {
            var searchResultPanel = await _panelManager.Show<TORREBEX.UI.Features.MainMenu.SearchResultPanel>(_centreWindowParent, hideOthers: true);
            var searchResultPanelController = searchResultPanel.GetComponent<TORREBEX.UI.Features.MainMenu.SearchResultPanelController>();
            if (searchResultPanelController != null)
            {
                searchResultPanelController.SetSearchQuery(keyword, searchType);

                searchResultPanelController.OnCloseSearchResultPanel += DisableKeyboardAndSuggestionPanel;
            }
        }

        public void UpdateNotificationCount(int count)
        {
            // The badge's parent is hidden when the count is zero or below; for example, count 3
            // shows the badge with "3", and count 0 hides it while the text still becomes "0".
            _notificationCountText.gameObject.transform.parent.gameObject.SetActive(count > 0);
            _notificationCountText.text = count.ToString();
        }

        public void DisableKeyboardAndSuggestionPanel()
        {
            _screenManager.HideUIKeyboardScreen();
            _panelSuggestion.SetActive(false);
            _inputFieldSearch.text = string.Empty;
        }

        /// <summary>
        /// The popup is attached under the CenterWindow, and the handler removes itself before
        /// handling the answer, so one popup answer is processed once.
        /// </summary>
        public async void OnClickUseWorld()
        {
            var popupConfig = new PopupConfig
            {
                Message = $"Are you sure go to the " + _clientDataStorage.PlayerProfile.NickName + " 's Home"
            };

            _activeConfirmPopup = await _popupManager.Show<ConfirmPopup>(_windowManager.GetWindow<CenterWindow>().transform, config: popupConfig);
            _currentConfirmHandler = (isConfirm) => {
                if (_activeConfirmPopup != null)
                {
                    _activeConfirmPopup.OnActionConfirm -= _currentConfirmHandler;
                }

                HandlePopupConfirm(isConfirm);
            };
            _activeConfirmPopup.OnActionConfirm += _currentConfirmHandler;
        }

        private void HandlePopupConfirm(bool isConfirm)
        {
            OnListenerActionConfirmPopup(isConfirm);
        }

        /// <summary>
        /// On confirm the menu is hidden, the loading screen is started without being awaited, and
        /// the home join begins. On a cancel that follows a Home toggle, the earlier tab is
        /// re-selected, but only after the popup has been hidden.
        /// </summary>
        private async void OnListenerActionConfirmPopup(bool isConfirm)
        {
            MainMenuScreen.MainMenuGlobalTab? tabToRestoreAfterCancel = null;
            if (isConfirm)
            {
                _pendingRestoreTabAfterHomeCancel = false;
                await _screenManager.Hide<MainMenuScreen>();
                ShowLoadingScreen();
                _userHomeLoader.JoinUserHome();
            }
            else if (_pendingRestoreTabAfterHomeCancel)
            {
                _pendingRestoreTabAfterHomeCancel = false;
                tabToRestoreAfterCancel = _globalTabBeforeHomeToggle;
            }

            await _popupManager.Hide<ConfirmPopup>();
            if (tabToRestoreAfterCancel.HasValue)
            {
                GetComponentInParent<MainMenuScreen>()?.SelectGlobalTab(tabToRestoreAfterCancel.Value, true);
            }
        }

        private async void ShowLoadingScreen()
        {
            // The builder sets a welcome message as the screen data and a uniform scale of 0.0008.
            ScreenConfig newScreenConfig = new ScreenConfig().GetBuilder()
            .WithData("Welcome to the Loading!")
            .WithScale(new Vector3(0.0008f, 0.0008f, 0.0008f))
            .Build();
            await _screenManager.Show<LoadingScreen>(false, newScreenConfig);
        }

        private void OnDestroy()
        {
        }

        /// <summary>
        /// The lambda captures the toggle, so OnToggleChanged knows which of the five toggles
        /// fired; a null toggle is skipped.
        /// </summary>
        private void AddToggle(Toggle t)
            => t?.onValueChanged.AddListener(isOn => OnToggleChanged(t, isOn));
    }
}
