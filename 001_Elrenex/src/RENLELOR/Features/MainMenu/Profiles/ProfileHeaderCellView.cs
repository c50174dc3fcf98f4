/*
 * Drives one profile header cell in a scrolling list: a display-mode dropdown, the profile's
 * current avatar card, the world the user is in, and the friend, follow and block state. SetData
 * is the entry point. It stores the profile in _currentProfileData, rebuilds and selects the
 * dropdowns, then starts the avatar and world loads without awaiting them, so their results land
 * on the view model later. OnEnable subscribes to the toggles, the button, the view model, the
 * avatar service and the interaction service, and OnDisable detaches the same handlers. Clicks on
 * the cards go back through the view model's events to popups and right-side detail windows, using
 * the cached _currentAvatarCard and _currentWorldCardData.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TORREBEX.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VContainer;
using EnhancedUI.EnhancedScroller;
using TMPro;
using Elrenex._App.Shared.Datas.ProfileAPI;
using Elrenex.Core.Ioc;
using Elrenex.Service.Avatar.Types;
using Elrenex.Service.Interaction;
using Elrenex.Service.Profile;
using Elrenex.Shared.DataStorage;
using Elrenex.Shared.Datas;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Service.Worlds;
using TORREBEX.UI.Features.Common;
using TORREBEX.UI.Management;
using RENLELOR.Features.MainMenu;
using RENLELOR.Features.MainMenu.Avatars;
using RENLELOR.Features.MainMenu.Panels;
using RENLELOR.Features.Popups;

namespace RENLELOR.Features.MainMenu.Profiles
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class ProfileHeaderCellView : EnhancedScrollerCellView
    {
        /// <summary>
        /// Member order must match the order of the dropdown options, because SetDisplayModeData
        /// casts the enum to an option index and OnMyDisplayModeChanged casts the index back. For
        /// example, BUSY is 2, which shows "Do Not Disturb".
        /// </summary>
        public enum DisplayMode
        {
            ONLINE,
            INVISIBLE,
            BUSY,
            AWAY
        }

        /// <summary>
        /// Consulted only when the value does not parse as a DisplayMode name. Keys are lowercase
        /// and the lookup lowercases its input, so "Private" maps to INVISIBLE.
        /// </summary>
        private static readonly Dictionary<string, DisplayMode> LegacyModeMap = new()
        {
            { "public", DisplayMode.ONLINE },
            { "private", DisplayMode.INVISIBLE }
        };

        /// <summary>
        /// Receives every bound value for the header and raises the card click events this view
        /// subscribes to in OnEnable.
        /// </summary>
        [SerializeField] private ProfileHeaderViewModel _profileHeaderViewModel;
        /// <summary>
        /// A toggle's position in this array is the index reported through OnTabSelected and
        /// accepted by SetTabState.
        /// </summary>
        [SerializeField] private Toggle[] _tabToggles;

        [SerializeField] private Button _btnEditProfile;

        [SerializeField] private UIItemAnimateController _uiItemAnimateController;

        /// <summary>
        /// The editable dropdown, shown only on the user's own profile. _otherProfileDisplay_mode
        /// is a read-only mirror with the same options and always the same selected index.
        /// </summary>
        [Header("Display_mode")] [SerializeField] private TMP_Dropdown _myDisplay_mode;
        [SerializeField] private TMP_Dropdown _otherProfileDisplay_mode;
        [SerializeField] private WorldItemRowCellView _currentWorldCard;
        [SerializeField] private UIItemAnimateController _animateCurrentWorldCard;
        [SerializeField] private Sprite _spriteCurrentWorldCardNoData;
        [SerializeField] private Image _thumbCurrentWorldCard;
        /// <summary>
        /// _currentWorldCardNoData and _currentWorldCardSocial are always switched to opposite
        /// states: the placeholder in SetNoDataState, the social part after a successful world
        /// load.
        /// </summary>
        [SerializeField] private GameObject _currentWorldCardNoData;
        [SerializeField] private GameObject _currentWorldCardSocial;
        [Inject] private ProfileServiceClient _profileServiceClient;
        [Inject] private FriendServiceClient _friendServiceClient;
        [Inject] private ClientDataStorage _clientDataStorage;
        [Inject] private InteractionServiceClient _interactionServiceClient;
        [Inject] private ElrenexApi _elrenexApi;
        [Inject] private TORREBEX.UI.Management.ScreenManager _screenManager;
        [Inject] private WorldServiceClient _worldServiceClient;

        /// <summary>
        /// Raised only when a toggle turns on, with the toggle's array index.
        /// </summary>
        public event Action<int> OnTabSelected; // Event when clicking tab
        public event Action OnEditProfile; // Event when click Edit
        /// <summary>
        /// Set first in SetData and read by LoadWorldInfoAsync for Online and WorldPresence, so the
        /// world load must not start before it is assigned.
        /// </summary>
        private ProfileData _currentProfileData;
        /// <summary>
        /// Holds the exact delegate instances added to the toggles so OnDisable can remove them. A
        /// new lambda would not match and could not be removed.
        /// </summary>
        private UnityAction<bool>[] _tabToggleListeners;

        public ProfileHeaderViewModel ProfileHeaderViewModel => _profileHeaderViewModel;

        /// <summary>
        /// An empty toggle array returns before the button, avatar, dropdown and card listeners are
        /// registered. OnDisable still runs its removals, which do nothing for handlers that were
        /// never added.
        /// </summary>
        private void OnEnable()
        {
            if (_tabToggles == null || _tabToggles.Length == 0)
            {
                Debug.LogError("Toggle array is empty in ProfileHeaderCellView!");
                return;
            }

            // Register event listeners for each Toggle
            _tabToggleListeners = new UnityAction<bool>[_tabToggles.Length];
            for (int i = 0; i < _tabToggles.Length; i++)
            {
                // A C# for loop shares one variable across iterations, so each lambda needs its
                // own copy. Without it, every toggle would report the final value of i.
                int tabIndex = i; // Prevent capture issue in lambda
                _tabToggleListeners[i] = isOn => HandleTabToggle(tabIndex, isOn);
                _tabToggles[i].onValueChanged.AddListener(_tabToggleListeners[i]);
            }

            _btnEditProfile.onClick.AddListener(OnClickEditProfile);

            // register action
            _elrenexApi.AvatarServiceClient.OnActionUsedAvatar += OnListenerActionUsedCompleted;

            // setup display mode
            InitializeDisplayModeDropdowns();

            RegisterActionListenerCurrentAvatarCard();
            RegisterActionListenerCurrenWorldCard();
        }

        /// <summary>
        /// Runs when any avatar is used. It only changes the thumbnail on the user's own profile,
        /// taking the first version's thumbnail URL without the "?size=160" suffix that
        /// SetThumbnailAvatarProfile adds.
        /// </summary>
        private void OnListenerActionUsedCompleted(AvatarVersionsResponse response)
        {
            if (response == null)
            {
                return;
            }

            if (_profileHeaderViewModel.IsMyProfile)
            {
                _profileHeaderViewModel.ThumbnailUrl = response.versions[0].thumbnailUrl;
            }
        }

        /// <summary>
        /// Rebuilds both dropdowns from the same four labels in DisplayMode order. Only the
        /// own-profile dropdown gets a change handler. The other one is left non-interactive with
        /// no listeners, so setting its value never reaches the server.
        /// </summary>
        private void InitializeDisplayModeDropdowns()
        {
            var displayOptions = new List<TMP_Dropdown.OptionData>
            {
                new TMP_Dropdown.OptionData("Online"),
                new TMP_Dropdown.OptionData("Invisible"),
                new TMP_Dropdown.OptionData("Do Not Disturb"),
                new TMP_Dropdown.OptionData("Away"),
            };

            // setup my profile
            _myDisplay_mode.ClearOptions();
            _myDisplay_mode.AddOptions(displayOptions);
            _myDisplay_mode.onValueChanged.RemoveAllListeners();
            _myDisplay_mode.onValueChanged.AddListener(OnMyDisplayModeChanged);
            _myDisplay_mode.interactable = true;

            // setup other profile
            _otherProfileDisplay_mode.ClearOptions();
            _otherProfileDisplay_mode.AddOptions(displayOptions);
            _otherProfileDisplay_mode.interactable = false;
            _otherProfileDisplay_mode.onValueChanged.RemoveAllListeners();
        }

        private void SetupDisplayModeProfile(bool isMyProfile)
        {
            // toggle status
            _myDisplay_mode.gameObject.SetActive(isMyProfile);
            _otherProfileDisplay_mode.gameObject.SetActive(!isMyProfile);
        }

        /// <summary>
        /// Maps a server string to a dropdown index. Null or empty becomes "ONLINE". Names parse
        /// case-insensitively ("busy" gives BUSY, index 2). Failing that, the legacy map is tried
        /// ("private" gives INVISIBLE, index 1). Any other value keeps ONLINE, index 0.
        /// Enum.TryParse also accepts numeric strings, so "3" gives AWAY.
        /// </summary>
        private void SetDisplayModeData(string serverMode)
        {
            if (string.IsNullOrEmpty(serverMode))
            {
                serverMode = "ONLINE";
            }

            DisplayMode matchedMode = DisplayMode.ONLINE;

            // parse `serverMode` as enum name: "ONLINE", "INVISIBLE",...
            if (Enum.TryParse(serverMode, true, out DisplayMode parsedMode))
            {
                matchedMode = parsedMode;
            } // Compatible with old data: "public", "private"
            else if (LegacyModeMap.TryGetValue(serverMode.ToLower(), out DisplayMode legacyMode))
            {
                matchedMode = legacyMode;
            }

            int setIndex = (int)matchedMode;

            // Set Dropdown Values
            _myDisplay_mode.SetValueWithoutNotify(setIndex);
            _otherProfileDisplay_mode.SetValueWithoutNotify(setIndex);

            // Refresh the displayed text
            _myDisplay_mode.RefreshShownValue();
            _otherProfileDisplay_mode.RefreshShownValue();
        }

        /// <summary>
        /// Converts the chosen index to the enum name, for example 3 to "AWAY". The server update
        /// is started and not awaited, and the mirror dropdown is updated at once, whatever the
        /// request's outcome.
        /// </summary>
        private async void OnMyDisplayModeChanged(int index)
        {
            // parse `serverMode` as enum name: "ONLINE", "INVISIBLE",...
            var modeEnum = (DisplayMode)index;
            string modeString = modeEnum.ToString();

            // Update server mode in background
            UpdateDisplayModeOnServerAsync(modeString);

            // Sync UI display simultaneously (without triggering events)
            _otherProfileDisplay_mode.SetValueWithoutNotify(index);
            _otherProfileDisplay_mode.RefreshShownValue();
        }

        /// <summary>
        /// Sends a ProfileData carrying only the uppercased mode and the signed-in user's id from
        /// ClientDataStorage, not the id of the displayed profile. A response whose Status is
        /// "success" in any case is logged. Other statuses pass silently, and exceptions are caught
        /// and logged, so nothing propagates to the caller.
        /// </summary>
        private async Task UpdateDisplayModeOnServerAsync(string displayMode)
        {
            // Always convert to uppercase (Upper) for strict API compliance
            string serverValue = displayMode.ToUpperInvariant();

            // get current userid
            var userId = _clientDataStorage.PlayerProfile.UserId;
            if (string.IsNullOrEmpty(userId))
            {
                Debug.LogError("[Profile] Can't find userid to update display mode!");
                return;
            }

            // setup profile data
            ProfileData updateData = new ProfileData
            {
                DisplayMode = serverValue,
                UserId = userId
            };

            try
            {
                // Call API (Silent - no UI blocking)
                var response = await _profileServiceClient.UpdateProfileAsync(updateData);
                if (response != null && response.Status?.Equals("success",
                        StringComparison.OrdinalIgnoreCase) == true)
                {
                    Debug.Log($"[Profile] Update display mode profile success: {response}");
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"[Profile] Error update display mode profile: {ex.Message}");
            }
        }

        #region Avatar Card

        // current avatar data
        private AvatarVersionsResponse _currentAvatarCard;

        /// <summary>
        /// Paired with RemoveActionListenerCurrentAvatarCard, called from OnDisable. Each enable
        /// adds the handlers once, and each disable removes them once.
        /// </summary>
        private void RegisterActionListenerCurrentAvatarCard()
        {
            _profileHeaderViewModel.OnActionClickUseAvatar += ClickUseAvatarListener;
            _profileHeaderViewModel.OnActionClickLikeAvatar += ClickLikeAvatarListener;
            _profileHeaderViewModel.OnActionClickViewDetailAvatar += ClickViewDetailAvatarListener;

            // register like platform data
            _interactionServiceClient.OnAvatarStatsUpdated += OnAvatarLikeStatusHasChanged;
        }

        /// <summary>
        /// The interaction service reports stats for any avatar. Only a stats object whose Id
        /// equals the cached card's id is applied: the cached card is updated so later use and like
        /// actions see the new values, and the view model is updated so the UI shows them.
        /// </summary>
        private void OnAvatarLikeStatusHasChanged(AvatarStats stats)
        {
            if (stats == null || _currentAvatarCard == null || string.IsNullOrEmpty(_currentAvatarCard.id))
            {
                return;
            }

            if (_currentAvatarCard.id == stats.Id)
            {
                _currentAvatarCard.userLiked = stats.IsLiked;
                _currentAvatarCard.likedCount = stats.TotalLikes;
                _profileHeaderViewModel.IsLikeStatus = stats.IsLiked;
                _profileHeaderViewModel.AvatarCardFavoriteCount = stats.TotalLikes.ToString();
            }
        }

        #region Popup Confirm

        /// <summary>
        /// The open confirm popup and its handler are kept in fields so
        /// RemoveActionListenerCurrentAvatarCard can detach a handler that is still waiting when
        /// the cell is disabled.
        /// </summary>
        [Inject] private WindowManager _windowManager;
        [Inject] private PopupManager _popupManager;
        private ConfirmPopup _activeConfirmPopup;
        private Action<bool> _currentConfirmHandler;

        /// <summary>
        /// Shows a confirm popup under the center window and then subscribes a handler. After the
        /// await, "this == null" uses Unity's overloaded equality, which is true once the component
        /// is destroyed, so a popup that finishes opening after destruction gets no handler.
        /// </summary>
        private async void ClickUseAvatarListener(bool isClick)
        {
            var config = new TORREBEX.UI.Components.PopupConfig
            {
                Message = "Are you sure use avatar: " + _currentAvatarCard.name
            };

            _activeConfirmPopup = await _popupManager.Show<ConfirmPopup>(
                _windowManager.GetWindow<CenterWindow>().transform, false, config);

            // if this cell view not alive, no-op
            if (this == null)
            {
                return;
            }

            // Stored in a field so the lambda can unsubscribe itself on first use. It passes the
            // avatar card as it is when the user answers, not as it was when the popup opened.
            _currentConfirmHandler = (isConfirm) =>
            {
                // Unsubscribe only this instance's one-off handler immediately to avoid
                // re-entrancy duplicates when handling now.
                if (_activeConfirmPopup != null)
                {
                    _activeConfirmPopup.OnActionConfirm -= _currentConfirmHandler;
                }

                OnListenerActionConfirmPopup(isConfirm, _currentAvatarCard);
            };

            _activeConfirmPopup.OnActionConfirm += _currentConfirmHandler;
        }

        /// <summary>
        /// On confirm, selects the avatar on the backend. Success stores it as
        /// ClientDataStorage.CurrentAvatar, which SetThumbnailAvatarProfile later reads, and shows
        /// a success alert. Failure shows an error alert and logs. Both the confirm and cancel
        /// paths end by hiding the ConfirmPopup, after any alert's Show call has completed.
        /// </summary>
        private async void OnListenerActionConfirmPopup(bool isConfirm,
            AvatarVersionsResponse avatarData)
        {
            if (isConfirm)
            {
                AvatarVersionsResponse avatar = avatarData;

                // Select avatar with backend
                bool success = await _elrenexApi.AvatarServiceClient.SelectAvatarAsync(avatar);

                // if this cell view not alive, no-op
                if (this == null)
                {
                    return;
                }

                if (success)
                {
                    // Update avatar
                    _clientDataStorage.CurrentAvatar = avatar;

                    await ShowAlertDialogPopupMessage(AlertType.Success, "Change Avatar",
                        "Change Avatar Success", null);
                }
                else
                {
                    await ShowAlertDialogPopupMessage(AlertType.Error, "Change Avatar",
                        "Change Avatar Failed", null);
                    Debug.LogError("Failed to select avatar");
                }
            }
            // if this cell view not alive, no-op
            if (this == null)
            {
                return;
            }

            await _popupManager.Hide<ConfirmPopup>();
        }

        #endregion

        private void ClickViewDetailAvatarListener(bool isClick)
        {
            ShowAvatarDetailWindow(_currentAvatarCard);
        }

        /// <summary>
        /// Sends the toggle as type "avatar" with the cached card's id. Nothing on the view model
        /// changes here: the card only changes through OnAvatarLikeStatusHasChanged when the
        /// service raises OnAvatarStatsUpdated.
        /// </summary>
        private async void ClickLikeAvatarListener(bool isClick)
        {
            if (_currentAvatarCard == null)
            {
                return;
            }

            await _interactionServiceClient.ToggleLikeOptimisticAsync("avatar", _currentAvatarCard.id);
        }

        /// <summary>
        /// Besides undoing the subscriptions, clears _currentAvatarCard so stats events arriving
        /// after disable match no card and are ignored.
        /// </summary>
        private void RemoveActionListenerCurrentAvatarCard()
        {
            _profileHeaderViewModel.OnActionClickUseAvatar -= ClickUseAvatarListener;
            _profileHeaderViewModel.OnActionClickLikeAvatar -= ClickLikeAvatarListener;
            _profileHeaderViewModel.OnActionClickViewDetailAvatar -= ClickViewDetailAvatarListener;
            _interactionServiceClient.OnAvatarStatsUpdated -= OnAvatarLikeStatusHasChanged;

            if (_activeConfirmPopup != null)
            {
                _activeConfirmPopup.OnActionConfirm -= _currentConfirmHandler;
                _activeConfirmPopup = null;
                _currentConfirmHandler = null;
            }

            _currentAvatarCard = null;
        }

        #region API Request Avatar datas

        /// <summary>
        /// Started without awaiting from SetData. It fetches the current avatar by UserId, then
        /// stats by the profile's AvatarId, which fill likedCount and selectedCount. It then
        /// requests a stats refresh for the fetched avatar's id, and any cached stats override
        /// those values. A null at either fetch stops without binding anything. Each await is
        /// followed by a destroyed-component check.
        /// </summary>
        private async void SetupCurrentAvatarCard(ProfileData profileData, bool isMyProfile)
        {
            if (profileData == null || string.IsNullOrEmpty(profileData.UserId))
            {
                Debug.LogWarning("Invalid ProfileData or UserId.");
                return;
            }

            try
            {
                // Get current avatar from user profile
                AvatarVersionsResponse avatarResponse =
                    await _elrenexApi.AvatarServiceClient.GetCurrentAvatarByUserAsync(profileData.UserId);
                // if this cell view not alive, no-op
                if (this == null)
                {
                    return;
                }

                if (avatarResponse == null)
                {
                    return;
                }

                // get avatar like platform
                var avatarLiked = await _interactionServiceClient.GetAvatarStatsAsync(profileData.AvatarId);
                // if this cell view not alive, no-op
                if (this == null)
                {
                    return;
                }

                if (avatarLiked == null)
                {
                    return;
                }

                // update data from cache every time
                avatarResponse.likedCount = avatarLiked.Data.TotalLikes;
                avatarResponse.selectedCount = avatarLiked.Data.UniqueUsersCount;
                await _interactionServiceClient.RequestAvatarStatsUpdate(avatarResponse.id);
                // if this cell view not alive, no-op
                if (this == null)
                {
                    return;
                }

                if (_interactionServiceClient.TryGetCachedAvatarStats(avatarResponse.id, out var stats))
                {
                    avatarResponse.userLiked = stats.IsLiked;
                    avatarResponse.likedCount = stats.TotalLikes;
                    avatarResponse.selectedCount = stats.UniqueUsersCount;
                }

                // Save current avatar
                _currentAvatarCard = avatarResponse;

                // Card tilt is turned off for the user's own avatar and for non-public avatars.
                // This method never turns it back on.
                if (isMyProfile || !avatarResponse.@public)
                {
                    // disable modify tilt rotation
                    if (_uiItemAnimateController != null)
                    {
                        _uiItemAnimateController.SetEnabled(false);
                    }
                }

                // Update UI
                if (_profileHeaderViewModel != null)
                {
                    _profileHeaderViewModel.SetCurrentAvatarCardData(avatarResponse);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("Lỗi khi lấy thông tin Avatar: " + ex.Message);
            }
        }

        /// <summary>
        /// CustomTitle falls back to title when null, so the calls here, which pass null, show the
        /// same text in both fields.
        /// </summary>
        private async Task ShowAlertDialogPopupMessage(AlertType type, string title, string message,
            string customTitle = null)
        {
            if (this == null)
            {
                return;
            }

            var config = new AlertDialogConfig
            {
                Type = type,
                Title = title,
                Message = message,
                CustomTitle = customTitle ?? title
            };

            await _popupManager.Show<AlertDialogPopup>(
                _windowManager.GetWindow<CenterWindow>().transform, false, config);
        }

        #endregion

        /// <summary>
        /// Hides the world detail window first, so only one right-side detail window is open at a
        /// time. It then opens AvatarDetailWindow at the right-window position under MainMenuScreen
        /// and passes the avatar to its controller, if the window has one.
        /// </summary>
        private async void ShowAvatarDetailWindow(AvatarVersionsResponse avatarData)
        {
            if (this == null)
            {
                return;
            }

            await _windowManager.Hide<WorldDetailWindow>();

            // if this cell view not alive, no-op
            if (this == null)
            {
                return;
            }

            var mainMenuScreen = _screenManager.GetScreen<MainMenuScreen>();

            var windowConfig = new WindowConfig()
                .GetBuilder()
                .WithPosition(WindowConstConfig.RightWindowTrans)
                .WithRotation(WindowConstConfig.RightWindowRotation)
                .WithParent(mainMenuScreen.transform)
                .Build();
            var window = await _windowManager.Show<AvatarDetailWindow>(false, windowConfig);
            // if this cell view not alive, no-op
            if (this == null)
            {
                return;
            }

            var controller = window.GetComponent<AvatarDetailController>();
            if (controller != null)
            {
                controller.Initialize(avatarData);
            }
        }

        #endregion

        #region Card World

        /// <summary>
        /// Set only after LoadWorldInfoAsync binds a world. The world detail window opens with this
        /// value, which stays null until the first successful load.
        /// </summary>
        private WorldData _currentWorldCardData;

        private void RegisterActionListenerCurrenWorldCard()
        {
            _profileHeaderViewModel.OnActionClickViewDetailWorld += ClickViewDetailWorld;
        }

        private void ClickViewDetailWorld(bool obj)
        {
            ShowWorldDetailWindow(_currentWorldCardData);
        }

        /// <summary>
        /// Mirrors ShowAvatarDetailWindow but looks up MainMenuScreen up to 3 times. Trace: lookups
        /// 0, 1 and 2 each fail and each waits 100 ms, so about 300 ms pass before the error is
        /// logged and the method returns without opening a window.
        /// </summary>
        private async void ShowWorldDetailWindow(WorldData worldData)
        {
            if (this == null)
            {
                return;
            }

            await _windowManager.Hide<AvatarDetailWindow>();

            // if this cell view not alive, no-op
            if (this == null)
            {
                return;
            }

            const int maxRetries = 3; // Adjust to match EnsureWindowPrefabsAsync time window
            const int retryDelayMs = 100;
            MainMenuScreen mainMenuScreen = null;
            for (int attempt = 0; attempt < maxRetries; attempt++)
            {
                mainMenuScreen = _screenManager.GetScreen<MainMenuScreen>();
                if (mainMenuScreen != null)
                {
                    break;
                }

                Debug.LogWarning(
                    $"[WorldCategories] MainMenuScreen not found, retrying... ({attempt + 1}/{maxRetries})");
                await Task.Delay(retryDelayMs); // Wait for UIManager.EnsureWindowPrefabsAsync to finish

                if (this == null)
                {
                    return;
                }
            }

            if (mainMenuScreen == null)
            {
                Debug.LogError("[WorldCategories] Transform main menu screen not found after retries");
                return;
            }

            var windowConfig = new WindowConfig()
                .GetBuilder()
                .WithPosition(WindowConstConfig.RightWindowTrans)
                .WithRotation(WindowConstConfig.RightWindowRotation)
                .WithParent(mainMenuScreen.transform)
                .Build();

            var window = await _windowManager.Show<WorldDetailWindow>(false, windowConfig);
            // if this cell view not alive, no-op
            if (this == null)
            {
                return;
            }

            var controller = window.GetComponent<WorldDetailController>();
            if (controller != null)
            {
                controller.SetData(worldData);
            }
        }

        private void ClickLikeWorldListener(bool obj)
        {
        }

        private void ClickUseWorldListener(bool obj)
        {
        }

        private void RemoveActionListenerCurrenWorldCard()
        {
            _profileHeaderViewModel.OnActionClickViewDetailWorld -= ClickViewDetailWorld;
        }

        /// <summary>
        /// Chooses a world to show or sets a placeholder message. Other profile offline: "not in
        /// world". Online with no WorldPresence: "private world". If WorldPresence has WorldId "w1"
        /// and VrWorldId is empty or "w1", the card is built from the presence without an API call.
        /// If VrWorldId is "w2", "w2" is fetched instead. Own profile: the home world is fetched by
        /// id, otherwise the stored current world is used.
        /// </summary>
        private async void LoadWorldInfoAsync(bool isMyProfile, string worldId)
        {
            // For other profiles, if offline, no world to display
            if (!isMyProfile && !_currentProfileData.Online)
            {
                SetNoDataState();
                _profileHeaderViewModel.WorldNoDataMessage = "No data\nUser currently not in world";
                return;
            }


            // Tilt is enabled only for other profiles. Every no-data path then disables it again
            // through SetNoDataState.
            _animateCurrentWorldCard.SetEnabled(!isMyProfile);
            WorldData worldData = null;

            try
            {
                if (isMyProfile)
                {
                    // Get data from ClientDataStorage
                    if (_clientDataStorage.IsInUserHome)
                    {
                        worldData = await _worldServiceClient.GetWorldByID(_clientDataStorage.CurrentWorldId);
                    }
                    else
                    {
                        worldData = _clientDataStorage.GetCurrentWorld();
                    }
                }
                else
                {
                    // For other profiles: Check if user is in a private world (by checking actual session)
                    // Note: VrWorldId from API is the world the user is in, but if WorldPresence is empty,
                    // it means the world is private or user hasn't joined any world
                    if (_currentProfileData.Online && _currentProfileData.WorldPresence == null)
                    {
                        // Online but no world presence - likely in a private world
                        SetNoDataState();
                        _profileHeaderViewModel.WorldNoDataMessage =
                            "No data\nUser currently in private world";
                        return;
                    }

                    // Check WorldPresence first (has name, thumbnail, and like/join count)
                    if (_currentProfileData.WorldPresence != null &&
                        !string.IsNullOrEmpty(_currentProfileData.WorldPresence.WorldId))
                    {
                        // Only use WorldPresence if it matches the VrWorldId (if VrWorldId is available)
                        if (string.IsNullOrEmpty(worldId) ||
                            worldId == _currentProfileData.WorldPresence.WorldId)
                        {
                            worldData = new WorldData
                            {
                                WorldId = _currentProfileData.WorldPresence.WorldId,
                                Metadata = new WorldMetadata
                                {
                                    Name = _currentProfileData.WorldPresence.Name
                                },
                                Thumbnail = _currentProfileData.WorldPresence.Thumbnail,
                                Likes = _currentProfileData.WorldPresence.TotalLikes,
                                Joins = _currentProfileData.WorldPresence.TotalJoined
                            };
                        }
                    }

                    // If WorldPresence not available or VrWorldId mismatch, fetch from API
                    if (worldData == null)
                    {
                        // If no VrWorldId, user is not in any world
                        if (string.IsNullOrEmpty(worldId))
                        {
                            SetNoDataState();
                            _profileHeaderViewModel.WorldNoDataMessage =
                                "No data\nUser currently not in world";
                            return;
                        }

                        worldData = await _worldServiceClient.GetWorldByID(worldId);
                        // if this cell view not alive, no-op
                        if (this == null)
                        {
                            return;
                        }
                    }
                }

                // Check if worldData is null
                if (worldData == null)
                {
                    SetNoDataState();
                    _profileHeaderViewModel.WorldNoDataMessage = "No data\nUser currently not in world";
                    return;
                }

                if (_currentWorldCard == null)
                {
                    Debug.LogError(
                        "[ProfileHeaderCellView] _currentWorldCard is not assigned in the Inspector.");
                    SetNoDataState();
                    _profileHeaderViewModel.WorldNoDataMessage = "No data\nUser currently not in world";
                    return;
                }

                // load count like platform
                var listWorldIds = new List<string>()
                {
                    worldData.WorldId
                };
                // Asks the interaction service to refresh this world's stats before the card is
                // bound. If this throws, the catch shows the placeholder instead of the world.
                await _interactionServiceClient.RequestWorldStatsUpdate(listWorldIds);
                // if this cell view not alive, no-op
                if (this == null)
                {
                    return;
                }

                _currentWorldCardData = worldData;
                _currentWorldCardNoData.SetActive(false);
                _currentWorldCardSocial.SetActive(true);

                _currentWorldCard.SetData(worldData);

                // An empty thumbnail leaves the view model's URL unchanged and shows the
                // placeholder sprite directly.
                if (!string.IsNullOrEmpty(worldData.Thumbnail))
                {
                    _profileHeaderViewModel.WorldThumbnailUrl = worldData.Thumbnail;
                }
                else
                {
                    _thumbCurrentWorldCard.sprite = _spriteCurrentWorldCardNoData;
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"Failed to load world info: {ex.Message}");
                // if this cell view not alive, no-op
                if (this == null)
                {
                    return;
                }

                SetNoDataState();
                _profileHeaderViewModel.WorldNoDataMessage = "No data\nUser currently not in world";
            }
        }

        /// <summary>
        /// Puts the world card into its placeholder look. Each caller sets WorldNoDataMessage
        /// itself afterwards, which is how the offline, private and failure cases show different
        /// text.
        /// </summary>
        private void SetNoDataState()
        {
            _thumbCurrentWorldCard.sprite = _spriteCurrentWorldCardNoData;
            _currentWorldCardNoData.SetActive(true);
            _currentWorldCardSocial.SetActive(false);
            _animateCurrentWorldCard.SetEnabled(false);
        }

        #endregion

        /// <summary>
        /// Set data profile, check user profile and bind data to UI
        /// </summary>
        public async Task SetData(ProfileData profileData, bool isMyProfile)
        {
            // Must be assigned before LoadWorldInfoAsync starts, since that method reads Online
            // and WorldPresence from this field. The method awaits nothing, so it runs
            // synchronously to its end, while the avatar and world loads it starts finish later.
            _currentProfileData = profileData;

            // setup display mode
            SetupDisplayModeProfile(isMyProfile);
            InitializeDisplayModeDropdowns();
            // The dropdowns are rebuilt before the value is set, because ClearOptions would
            // otherwise discard the selection.
            SetDisplayModeData(profileData.DisplayMode);

            // setup current avatar
            SetupCurrentAvatarCard(profileData, isMyProfile);

            // setup world data
            LoadWorldInfoAsync(isMyProfile, profileData.VrWorldId);

            // Set data for view model
            _profileHeaderViewModel.SetupData(profileData, isMyProfile);

            // set Thumbnail avatar profile
            SetThumbnailAvatarProfile();

            // check users is friend
            _profileHeaderViewModel.FriendType = "StrangerUser";
            if (!isMyProfile)
            {
                _profileHeaderViewModel.IsBlock = IsProfileBlocked(profileData);
                // A blocked profile returns here, so FollowingCount is not assigned for it.
                if (_profileHeaderViewModel.IsBlock)
                {
                    // Since data of user is blocked, so no need check follow and friend ship anymore
                    return;
                }

                _profileHeaderViewModel.IsFollow = false;

                CheckFriendShip(profileData);
                CheckUserFollowed(profileData);
            }

            _profileHeaderViewModel.FollowingCount = profileData.FollowingCount.ToString();
        }

        /// <summary>
        /// Only the user's own profile with a stored current avatar gets a new URL: the first
        /// version's thumbnail with a "?size=160" query added. Other profiles keep whatever
        /// SetupData assigned.
        /// </summary>
        private void SetThumbnailAvatarProfile()
        {
            var isMyProfile = _profileHeaderViewModel.IsMyProfile;
            if (isMyProfile && _clientDataStorage.CurrentAvatar != null)
            {
                _profileHeaderViewModel.ThumbnailUrl = _clientDataStorage.CurrentAvatar.versions[0].thumbnailUrl +
                                                       "?size=160";
            }
        }

        private void OnClickEditProfile()
        {
            OnEditProfile?.Invoke();
        }

        /// <summary>
        /// Select tab action and notify to controller
        /// </summary>
        private void HandleTabToggle(int tabIndex, bool isOn)
        {
            if (isOn)
            {
                OnTabSelected?.Invoke(tabIndex);
            }
        }

        /// <summary>
        /// Select Status Tab
        /// </summary>
        public void SetTabState(int selectedIndex)
        {
            if (_tabToggles == null || selectedIndex < 0 || selectedIndex >= _tabToggles.Length)
            {
                return;
            }

            // Only select the Toggle itself, no need to turn off all others
            _tabToggles[selectedIndex].SetIsOnWithoutNotify(true);
        }

        /// <summary>
        /// Precedence: invalid data or a null RelationStatus gives StrangerUser, and IsFriend gives
        /// FriendUser. Otherwise the relation's RequestStatus is used, falling back to the
        /// profile's, then to "". The switch is exact and case-sensitive, so "SENT" gives
        /// FriendRequestUser but "sent" gives StrangerUser. InvitationId is cleared only on the
        /// early-return paths.
        /// </summary>
        private void CheckFriendShip(ProfileData profileData)
        {
            if (profileData == null || string.IsNullOrEmpty(profileData.UserId))
            {
                Debug.LogError("[ProfileHeaderCellView] Invalid profileData for UpdateFriendshipStatus.");
                _profileHeaderViewModel.FriendType = "StrangerUser";
                _profileHeaderViewModel.InvitationId = null;
                return;
            }

            // Priority to check status according to RelationStatus from ProfileData
            var relation = profileData.RelationStatus;
            if (relation == null)
            {
                Debug.LogWarning(
                    $"RelationStatus is null for user {profileData.UserId}. Default to Stranger.");
                _profileHeaderViewModel.FriendType = "StrangerUser";
                _profileHeaderViewModel.InvitationId = null;
                return;
            }

            // Check based on state AreFriends
            if (relation.IsFriend)
            {
                _profileHeaderViewModel.FriendType = "FriendUser";
                _profileHeaderViewModel.InvitationId = null;
                return;
            }

            string requestStatus = relation.RequestStatus;
            if (string.IsNullOrEmpty(requestStatus))
            {
                // Fallback: Use ProfileData.RequestStatus
                requestStatus = profileData.RequestStatus ?? "";
            }

            switch (requestStatus)
            {
                // request friend sent to other
                case "SENT":
                    _profileHeaderViewModel.FriendType = "FriendRequestUser";
                    break;

                // received from others
                case "ACCEPTED":
                case "received":
                case "PENDING":
                    _profileHeaderViewModel.FriendType = "RequestReceivedUser";
                    break;
                default:
                    // not friend, not follow, no request
                    _profileHeaderViewModel.FriendType = "StrangerUser";
                    break;
            }
        }

        /// <summary>
        /// A null RelationStatus leaves IsFollow unchanged. SetData sets it to false just before
        /// this call, so that is the result.
        /// </summary>
        private void CheckUserFollowed(ProfileData profileData)
        {
            if (profileData == null || string.IsNullOrEmpty(profileData.UserId))
            {
                Debug.LogError("[ProfileHeaderCellView] Invalid profileData for CheckUserFollowed.");
                _profileHeaderViewModel.IsFollow = false;
                return;
            }

            // Determine if you are following using your RelationStatus
            if (profileData.RelationStatus != null)
            {
                _profileHeaderViewModel.IsFollow = profileData.RelationStatus.IsFollowing;
            }
        }

        /// <summary>
        /// Public and has a side effect: a blocked profile also sets FriendType to BlockedUser. A
        /// null profile counts as not blocked.
        /// </summary>
        public bool IsProfileBlocked(ProfileData profile)
        {
            if (profile == null)
            {
                return false;
            }

            if (profile.IsBlocked)
            {
                _profileHeaderViewModel.FriendType = "BlockedUser";
            }

            return profile.IsBlocked;
        }

        /// <summary>
        /// Each removal is guarded because OnDisable can run after an OnEnable that returned early
        /// or during teardown. The loop stops at the shorter of the two arrays, and the listener
        /// array is set to null so the next OnEnable builds new delegates.
        /// </summary>
        private void OnDisable()
        {
            // Remove event listeners when disabled
            if (_tabToggles != null && _tabToggleListeners != null)
            {
                for (int i = 0; i < _tabToggles.Length && i < _tabToggleListeners.Length; i++)
                {
                    if (_tabToggles[i] != null)
                    {
                        _tabToggles[i].onValueChanged.RemoveListener(_tabToggleListeners[i]);
                    }
                }

                _tabToggleListeners = null;
            }

            if (_btnEditProfile != null)
            {
                _btnEditProfile.onClick.RemoveListener(OnClickEditProfile);
            }

            // un-register action
            if (_elrenexApi != null && _elrenexApi.AvatarServiceClient != null)
            {
                _elrenexApi.AvatarServiceClient.OnActionUsedAvatar -= OnListenerActionUsedCompleted;
            }

            RemoveActionListenerCurrentAvatarCard();
            RemoveActionListenerCurrenWorldCard();
        }
    }
}
