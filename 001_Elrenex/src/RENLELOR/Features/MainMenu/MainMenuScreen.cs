/*
 * Runs the main menu. On enable it opens the left, centre and bottom windows through the window
 * manager. It waits until the left and bottom windows exist, then selects a starting global tab.
 * SelectGlobalTab is the main route for tab changes: it ignores calls that come too soon after the
 * last one by comparing Time.time with _lastTabSwitchTime, sends left-group tabs to the left
 * window and the rest to the bottom window, and raises OnGlobalTabChanged. _initialGlobalTab holds
 * the tab for the next enable and is set by OnDataReceived or OnDisable. Setting
 * _lastTabSwitchTime to -10 lets the next selection pass the time check.
 */
using System;
using System.Collections;
using Newtonsoft.Json;
using Elrenex.Api;
using Elrenex.Core.Ioc;
using Elrenex.Shared.Datas;
using TORREBEX.UI;
using TORREBEX.UI.Components;
using TORREBEX.UI.Features.Common;
using UnityEngine;
using UnityEngine.InputSystem;
using Object = System.Object;

namespace RENLELOR.Features.MainMenu
{
    /// <summary>
    /// The window fields start null and are filled only when each asynchronous show finishes. Every
    /// use of them therefore goes through a null-conditional call or waits in a coroutine until
    /// they are set.
    /// </summary>
    [Injectable(Scope.CLIENT_ROOT)]
    public class MainMenuScreen : TORREBEX.UI.Components.Screen
    {
        private LeftWindow _leftWindow;
        private RightWindow _rightWindow;
        private CenterWindow _centreWindow;
        private BottomWindow _bottomWindow;
        
        /// <summary>
        /// _initialGlobalTab is what the next enable selects, while _currentGlobalTab is what a
        /// rejected rapid call restores in the toggles.
        /// </summary>
        private MainMenuGlobalTab _initialGlobalTab = MainMenuGlobalTab.World;
        private MainMenuGlobalTab _currentGlobalTab = MainMenuGlobalTab.World;
        /// <summary>
        /// -10 lets the first switch pass the 0.3 s check, because Time.time - (-10) is at least
        /// 10.
        /// </summary>
        private float _lastTabSwitchTime = -10f;
        
        public LeftWindow LeftWindow => _leftWindow;
        
        [SerializeField] private InputActionAsset _playerVRInputAction;
        
        /// <summary>
        /// Runs from the inspector context menu: it sends a fixed search for active worlds (offset
        /// 0, limit 10) and writes the raw JSON to the log at error level.
        /// </summary>
        [ContextMenu("Test API Search world")]
        public async void TestSearchWorld()
        {
            var rawJson =
                await _elrenexApi.ApiRequest.GetAsync(
                    $"/vrworlds/search?query=world&publish_status=&status=active&offset=0&fuzziness=2&filter_owner=false&limit=10");
            
            ApiResponse<WorldListResult> response = JsonConvert.DeserializeObject<ApiResponse<WorldListResult>>(rawJson);
            Debug.LogError($"[API_SEARCH_WORLD] Response: {rawJson}");
        }
        
        /// <summary>
        /// Raised after each accepted SelectGlobalTab call, even when the same tab is selected
        /// again, and by SelectSocialTabVisualOnly. Rejected rapid calls never raise it.
        /// </summary>
        public event Action<MainMenuGlobalTab> OnGlobalTabChanged;
        
        /// <summary>
        /// forceSelection clears and re-applies the toggles even when tab equals the current tab.
        /// It does not bypass the 0.3 s time check, so callers that must win reset
        /// _lastTabSwitchTime first.
        /// </summary>
        public void SelectGlobalTab(MainMenuGlobalTab tab, bool forceSelection = false) {
            
            // A call within 0.3 s of the last accepted switch is rejected. For example, a switch
            // at 5.0 s followed by a call at 5.2 s gives 0.2 < 0.3, so the call is rejected, while
            // a call at 5.35 s is accepted.
            if (Time.time - _lastTabSwitchTime < 0.3f) {
                _leftWindow?.ClearAllToggles();
                _bottomWindow?.ClearAllToggles();
                
                // The rejected call may already have changed a toggle, so every toggle is cleared
                // and the current tab's toggle is set again. Left tabs get false here, and bottom
                // tabs use their own select methods.
                switch (_currentGlobalTab)
                {
                    case MainMenuGlobalTab.Home:
                        _leftWindow?.SelectHomeTab(false);
                        break;
                    case MainMenuGlobalTab.World:
                        _leftWindow?.SelectWorldTab(false);
                        break;
                    case MainMenuGlobalTab.Avatar:
                        _leftWindow?.SelectAvatarTab(false);
                        break;
                    case MainMenuGlobalTab.Social:
                        _leftWindow?.SelectSocialTab(false);
                        break;
                    case MainMenuGlobalTab.Event:
                        _leftWindow?.SelectEventTab(false);
                        break;
                    case MainMenuGlobalTab.More:
                        _leftWindow?.SelectMoreTab(false);
                        break;
                    case MainMenuGlobalTab.WorldPlaylist:
                        _leftWindow?.SelectWorldPlaylistTab(false);
                        break;
                    case MainMenuGlobalTab.Wallet:
                        _bottomWindow?.SelectWalletTab();
                        break;
                    case MainMenuGlobalTab.Store:
                        _bottomWindow?.SelectStoreTab();
                        break;
                    case MainMenuGlobalTab.Notification:
                        _bottomWindow?.SelectNotificationTab();
                        break;
                    case MainMenuGlobalTab.Settings:
                        _bottomWindow?.SelectSettingsTab();
                        break;
                    case MainMenuGlobalTab.Profile:
                        _bottomWindow?.SelectProfileTab();
                        break;
                }
                
                // The timestamp is not updated here, so the 0.3 s window is always measured from
                // the last accepted switch, not from the rejected call.
                return;
            }
            
            _lastTabSwitchTime = Time.time;
            
            // When the same tab is chosen again without force, the toggles are not cleared, but
            // the tab is still selected and the event still fires.
            if (_currentGlobalTab != tab || forceSelection)
            {
                _currentGlobalTab = tab;
                _leftWindow?.ClearAllToggles();
                _bottomWindow?.ClearAllToggles();
            }
            
            switch (tab)
            {
                case MainMenuGlobalTab.Home:
                    _leftWindow?.SelectHomeTab(true);
                    break;
                case MainMenuGlobalTab.World:
                    _leftWindow?.SelectWorldTab(true);
                    break;
                case MainMenuGlobalTab.Avatar:
                    _leftWindow?.SelectAvatarTab(true);
                    break;
                case MainMenuGlobalTab.Social:
                    _leftWindow?.SelectSocialTab(true);
                    break;
                case MainMenuGlobalTab.Event:
                    _leftWindow?.SelectEventTab(true);
                    break;
                case MainMenuGlobalTab.More:
                    _leftWindow?.SelectMoreTab(true);
                    break;
                case MainMenuGlobalTab.WorldPlaylist:
                    _leftWindow?.SelectWorldPlaylistTab(true);
                    break;
                // Wallet, Store, Notification, Settings and Profile all land here and are handed
                // to the bottom window as the enum value.
                default:
                    _bottomWindow?.ActivateBottomTab(tab);
                    break;
            }

            OnGlobalTabChanged?.Invoke(tab);
        }
        
        public MainMenuGlobalTab CurrentGlobalTab => _currentGlobalTab;
        
        public void GoToHome() => SelectGlobalTab(MainMenuGlobalTab.Home);
        public void GoToWorld() => SelectGlobalTab(MainMenuGlobalTab.World);
        public void GoToAvatar() => SelectGlobalTab(MainMenuGlobalTab.Avatar);
        public void GoToSocial() => SelectGlobalTab(MainMenuGlobalTab.Social);
        public void GoToEvent() => SelectGlobalTab(MainMenuGlobalTab.Event);
        public void GoToMore() => SelectGlobalTab(MainMenuGlobalTab.More);
        public void GoToWorldPlaylist() => SelectGlobalTab(MainMenuGlobalTab.WorldPlaylist);
        
        public void OpenWallet() => SelectGlobalTab(MainMenuGlobalTab.Wallet);
        public void OpenStore() => SelectGlobalTab(MainMenuGlobalTab.Store);
        /// <summary>
        /// OpenNotifications and OpenProfile go through coroutines, so they work even while the
        /// window they need is still being shown.
        /// </summary>
        public void OpenNotifications() => StartCoroutine(OpenNotificationsRoutine());
        public void OpenSettings() => SelectGlobalTab(MainMenuGlobalTab.Settings);
        public void OpenProfile() => StartCoroutine(OpenProfileRoutine());
        
        /// <summary>
        /// Moves the state to Social and clears the other toggles. It marks the left window with
        /// false, the same argument the rejected-call path uses, and then raises the event.
        /// </summary>
        public void SelectSocialTabVisualOnly()
        {
            
            _lastTabSwitchTime = -10f;
            _currentGlobalTab = MainMenuGlobalTab.Social;
            
            _leftWindow?.ClearAllToggles();
            _bottomWindow?.ClearAllToggles();
            _leftWindow?.SelectSocialTab(false);

            // Stamping the time here means a SelectGlobalTab call within the next 0.3 s is
            // rejected, and that rejection restores the Social toggle.
            _lastTabSwitchTime = Time.time;
            
            OnGlobalTabChanged?.Invoke(MainMenuGlobalTab.Social);
        }
        
        
        public void GoToMainHome() => SelectGlobalTab(MainMenuGlobalTab.Home);

        /// <summary>
        /// Polls once per frame until the bottom window exists. It then clears the timestamp so the
        /// forced selection cannot be rejected as a rapid call.
        /// </summary>
        private IEnumerator OpenNotificationsRoutine()
        {
            while (_bottomWindow == null) yield return null;
            _lastTabSwitchTime = -10f;
            SelectGlobalTab(MainMenuGlobalTab.Notification, forceSelection: true);
        }

        /// <summary>
        /// Waits for the left window rather than the bottom one, and then forces the Social tab.
        /// </summary>
        private IEnumerator OpenProfileRoutine()
        {
            while (_leftWindow == null) yield return null;
            _lastTabSwitchTime = -10f;
            SelectGlobalTab(MainMenuGlobalTab.Social, forceSelection: true);
        }
        
        /// <summary>
        /// A MainMenuGlobalTab payload only sets the tab for the next ShowAllWindowCoroutine run
        /// and does not switch tabs immediately. Any other payload goes to the base screen.
        /// </summary>
        protected override void OnDataReceived(Object data)
        {
            if (data is MainMenuGlobalTab initialTab)
            {
                _initialGlobalTab = initialTab;
            }
            else
            {
                base.OnDataReceived(data); 
            }
        }
        
        /// <summary>
        /// Each enable reopens all windows; OnDisable hides them again.
        /// </summary>
        private void OnEnable() => StartCoroutine(ShowAllWindowCoroutine());

        /// <summary>
        /// The three show calls are async void, so they return at once and finish later in any
        /// order.
        /// </summary>
        private IEnumerator ShowAllWindowCoroutine() {
            
            _lastTabSwitchTime = -10f;
            _currentGlobalTab = _initialGlobalTab; 
            
            ShowCentreWindow();
            ShowLeftWindow();
            ShowBottomWindow();

            while (_leftWindow == null || _bottomWindow == null) yield return null;
            
            // Forcing makes the toggles be cleared and set even though _currentGlobalTab already
            // equals _initialGlobalTab.
            SelectGlobalTab(_initialGlobalTab, forceSelection: true);
        }
        
        /// <summary>
        /// Shows the left window at the preset position and rotation, parented to this screen's
        /// transform.
        /// </summary>
        private async void ShowLeftWindow()
        {
            LeftWindow window = await _windowManager.Show<LeftWindow>(
                false, 
                new WindowConfig().GetBuilder()
                    .WithPosition(WindowConstConfig.LeftWindowTrans)
                    .WithRotation(WindowConstConfig.LeftWindowRotation)
                    .WithParent(transform)
                    .Build());
            
            // Assigning the field is what releases the wait loops in ShowAllWindowCoroutine and
            // OpenProfileRoutine. Setup then gives the window this screen.
            _leftWindow = window;
            _leftWindow.Setup(this);
        }
        
        /// <summary>
        /// Only the centre window is placed without a rotation and gets no Setup call.
        /// </summary>
        private async void ShowCentreWindow()
        {
            var window = await _windowManager.Show<CenterWindow>(
                false,
                new WindowConfig().GetBuilder()
                    .WithPosition(WindowConstConfig.CenterWindowTrans)
                    .WithParent(transform)
                    .Build());
            
            _centreWindow = window;
        }
        
        private async void ShowBottomWindow()
        {
            BottomWindow bottomWindow = await _windowManager.Show<BottomWindow>(
                false,
                new WindowConfig()
                    .GetBuilder()
                    .WithPosition(WindowConstConfig.BottomWindowTrans)
                    .WithParent(transform)
                    .Build());
                
            _bottomWindow = bottomWindow;
            _bottomWindow.Setup(this);
        }
        
        public LeftWindow GetLeftWindow() => _leftWindow;
        public RightWindow GetRightWindow() => _rightWindow;
        public CenterWindow GetCentreWindow() => _centreWindow;
        public BottomWindow GetBottomWindow() => _bottomWindow;
        
        public void TestHideCentreWindow()
        {
            GetCentreWindow()?.Hide();
        }
        
        /// <summary>
        /// Picks the tab for the next enable: WorldPlaylist if the panel manager holds a music
        /// player or world playlist panel, otherwise World. It also clears the timestamp so that
        /// first selection passes the time check.
        /// </summary>
        public void OnDisable() {
            bool isShowingMusicPanel = _panelManager != null 
                && _panelManager.GetPanel<NetworkMusicPlayer.MusicPlayerPanel>() != null;
            bool isShowingPlaylistPanel = _panelManager != null
                && _panelManager.GetPanel<WorldPlayListPanel.WorldPlayListPanel>() != null;

            if (isShowingMusicPanel || isShowingPlaylistPanel)
            {
                _initialGlobalTab = MainMenuGlobalTab.WorldPlaylist;
                _currentGlobalTab = MainMenuGlobalTab.WorldPlaylist;
            }
            else
            {
                _initialGlobalTab = MainMenuGlobalTab.World;
                _currentGlobalTab = MainMenuGlobalTab.World;
            }
            _lastTabSwitchTime = -10f;
            HideAllWindows();
        }
        
        /// <summary>
        /// Hides the windows one after another, nulling each field only after its hide completes.
        /// Because this is async void, OnDisable returns before the hiding finishes.
        /// </summary>
        private async void HideAllWindows() {
            if (_leftWindow != null) {
                await _windowManager.Hide<LeftWindow>();
                _leftWindow = null;
            }

            if (_centreWindow != null) {
                await _windowManager.Hide<CenterWindow>();
                _centreWindow = null;
            }
            
            if (_bottomWindow != null) {
                await _windowManager.Hide<BottomWindow>();
                _bottomWindow = null;
            }
        }

        /// <summary>
        /// SelectGlobalTab sends Home through WorldPlaylist to the left window and every later
        /// member to the bottom window.
        /// </summary>
        public enum MainMenuGlobalTab
        {
            Home,
            World,
            Avatar,
            Social,
            Event,
            More,
            WorldPlaylist,
            Wallet,
            Store,
            Notification,
            Settings,
            Profile,
        }
    }
}
