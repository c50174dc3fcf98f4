/*
 * Drives a popup that lists the player's friends in a paged scroller and sends an invite for one
 * world, avatar or event to the friend the player picks. Show resets all state and loads the first
 * page. Later pages are requested from OnScrollerScrolled as the scroll nears its end. Each page
 * is appended to _masterFriendList and then filtered into _displayedFriends by the current search
 * keyword. Picking a friend opens a ProfileConfirmPopup, whose confirm handler runs the matching
 * invite call and reports the outcome in an alert dialog. _isLoading and _hasMoreData gate every
 * fetch, and OnDisable clears the lists and detaches the scroller, keyboard and confirm-popup
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using EnhancedUI;
using EnhancedUI.EnhancedScroller;
using Newtonsoft.Json.Linq;
using Elrenex._App.Features.CLIENT.TORREBEX_KEYBOARD.Scripts;
using Elrenex._App.Shared.Datas.ProfileAPI;
using Elrenex.Core.Ioc;
using Elrenex.Core.Localization.Runtime;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Features.Client.Runner;
using Elrenex.Service.Interaction;
using Elrenex.Service.Profile;
using Elrenex.Shared.DataStorage;
using Elrenex.Shared.Datas;
using TORREBEX.UI.Management;
using TORREBEX.UI.Components;
using TORREBEX.UI.Features.Common;
using RENLELOR.Features.Popups;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityWeld.Binding;
using VContainer;

namespace RENLELOR.Features.MainMenu.Profiles
{
    /// <summary>
    /// Serves as the scroller's data source: the scroller asks it for the row count, row size and
    /// row views, and each row shows up to _itemsPerRow friends.
    /// </summary>
    [Injectable(Scope.CLIENT_ROOT)]
    public class InviteFriendPopupController : MonoBehaviour, IEnhancedScrollerDelegate
    {
        [SerializeField] private TMP_InputField _inputFieldSearch;
        /// <summary>
        /// Each scroller cell is one row of friends, not one friend; see GetNumberOfCells.
        /// </summary>
        [SerializeField] private EnhancedScroller _scrollerListFriends;
        [SerializeField] private EnhancedScrollerCellView _inviteFriendCellViewVerticalPrefab;
        [SerializeField] private Button _btnClose;
        /// <summary>
        /// Icon passed to the confirm popup for every invite type.
        /// </summary>
        [SerializeField] private Sprite _spritePopupConfirm;

        [Inject] private FriendServiceClient _friendServiceClient;
        [Inject] private InteractionServiceClient _interactionService;
        [Inject] private ElrenexApi _elrenexApi;
        [Inject] protected ScreenManager _screenManager;
        [Inject] private PopupManager _popupManager;
        [Inject] private WindowManager _windowManager;
        [Inject] private ClientDataStorage _clienDataStorage;
        [Inject] private ClientRunner _clientRunner;

        /// <summary>
        /// Every friend fetched since the last Show, in page order; it is only appended to, and is
        /// cleared by Show and OnDisable.
        /// </summary>
        private readonly List<ProfileData> _masterFriendList = new();
        /// <summary>
        /// The subset of _masterFriendList that matches _currentSearchKeyword; the scroller rows
        /// index into this list.
        /// </summary>
        private readonly List<ProfileData> _displayedFriends = new();
        private InviteDataType CurrentDataType { get; set; }
        /// <summary>
        /// Friends per scroller row, so row n starts at friend n * 4.
        /// </summary>
        private int _itemsPerRow = 4;
        /// <summary>
        /// Size returned by GetCellViewSize for every row.
        /// </summary>
        private readonly float _cellViewSize = 125f;
        /// <summary>
        /// The confirm popup currently subscribed to, paired with _currentConfirmHandler so
        /// UnsubscribeConfirmPopup can detach that exact delegate.
        /// </summary>
        private ProfileConfirmPopup _activeConfirmPopup;
        private Action<bool> _currentConfirmHandler;
        /// <summary>
        /// Id and display name of the target being invited to, set by Show; the name fills the
        /// success message.
        /// </summary>
        private string _idObjectInvited;
        private string _nameObjectInvited;

        /// <summary>
        /// Becomes false when a page returns fewer than PageSize items, a response has no items, a
        /// fetch throws, or the popup goes inactive during a fetch; while it is true, an extra
        /// placeholder row is counted.
        /// </summary>
        private bool _hasMoreData = true;
        private bool _isLoading;
        /// <summary>
        /// Zero-based count of pages already loaded; the next fetch uses offset _currentPage *
        /// PageSize.
        /// </summary>
        private int _currentPage;
        private const int PageSize = 20;

        private LocalizationManager _localizationManager;
        /// <summary>
        /// Stored lower-cased; empty means no filter is applied.
        /// </summary>
        private string _currentSearchKeyword = string.Empty;

        /// <summary>
        /// These keys are passed to GetLocalizedText; INVITE_SUCCESS_MESSAGE is used as a format
        /// string whose {0} receives _nameObjectInvited.
        /// </summary>
        const string INVITE_TO_WORLD_TITLE = "InviteToWorldTitle";
        const string INVITE_TO_WORLD_MESSAGE = "InviteToWorldMessage";
        const string INVITE_TO_AVATAR_TITLE = "InviteUseAvatarTitle";
        const string INVITE_TO_AVATAR_MESSAGE = "InviteUseAvatarMessage";
        const string INVITE_TO_EVENT_TITLE = "Mời tham gia sự kiện";
        const string INVITE_TO_EVENT_MESSAGE = "Bạn có chắc chắn muốn gửi lời mời tham gia sự kiện này không?";
        const string INVITE_SUCCESS_TITLE = "InviteSuccessTitle";
        const string INVITE_SUCCESS_MESSAGE = "InviteSuccessMessage";
        const string INVITE_FAILED_TITLE = "InviteFailedTitle";
        const string INVITE_FAILED_MESSAGE = "InviteFailedMessage";
        const string INVITE_INVALID_DATA_TITLE = "InviteInvalidDataTitle";
        const string INVITE_INVALID_DATA_MESSAGE = "InviteInvalidDataMessage";
        const string INVITE_CONNECTION_ERROR_TITLE = "Lỗi kết nối";
        const string INVITE_CONNECTION_ERROR_MESSAGE = "Đã xảy ra lỗi khi gửi lời mời. Vui lòng kiểm tra mạng và thử lại.";

        private void Awake()
        {
            // Falls back to the shared instance only when no manager has been assigned yet.
            if (_localizationManager == null)
                _localizationManager = LocalizationManager.Instance;
        }

        private void OnEnable()
        {
            // Listeners added here are removed in OnDisable, so they stay paired when the popup is
            // enabled again.
            _btnClose.onClick.AddListener(OnClickClose);
            _inputFieldSearch.onSelect.AddListener(OnSelectedInputFieldSearch);

            // Assigning the callback, rather than adding it, makes this the scroller's only scroll
            // callback; setting Delegate makes this class the data source.
            _scrollerListFriends.scrollerScrolled = OnScrollerScrolled;
            _scrollerListFriends.Delegate = this;
        }

        private void OnDisable()
        {
            _btnClose.onClick.RemoveListener(OnClickClose);
            _inputFieldSearch.onSelect.RemoveListener(OnSelectedInputFieldSearch);

            if (_scrollerListFriends != null)
            {
                _scrollerListFriends.scrollerScrolled = null;
                _scrollerListFriends.Delegate = null;
                _scrollerListFriends.ClearAll();
            }

            // The keyboard subscription is made only when the search field is focused, so it is
            // removed here if the keyboard still exists.
            if (KeyboardScreen.Instance != null)
                KeyboardScreen.Instance.OnTextSubmitted -= OnSearchSubmitted;

            // Emptying the lists means the next Show starts with no friends left over from a
            // previous session.
            _masterFriendList.Clear();
            _displayedFriends.Clear();
            // UnsubscribeConfirmPopup clears the two fields only when both are set, so the
            // explicit assignments below cover the case where only one of them is set.
            UnsubscribeConfirmPopup();
            _currentConfirmHandler = null;
            _activeConfirmPopup = null;
        }

        /// <summary>
        /// Detaches the handler from the active confirm popup so an old popup cannot run an invite
        /// later; it does nothing unless both the popup and the handler are set.
        /// </summary>
        private void UnsubscribeConfirmPopup()
        {
            if (_activeConfirmPopup != null && _currentConfirmHandler != null)
            {
                _activeConfirmPopup.OnActionConfirm -= _currentConfirmHandler;
                _activeConfirmPopup = null;
                _currentConfirmHandler = null;
            }
        }

        /// <summary>
        /// Resets paging and search, then loads the first page. dataType must match the name of an
        /// InviteDataType member exactly, because Enum.Parse here is case-sensitive and throws
        /// otherwise; for example, "World" parses but "world" throws.
        /// </summary>
        public void Show(string dataType, string idObjectInvited, string nameObjectInvited = null)
        {
            // A confirm popup left open from an earlier Show must not fire an invite for the new
            // target.
            UnsubscribeConfirmPopup();

            _masterFriendList.Clear();
            _displayedFriends.Clear();
            CurrentDataType = (InviteDataType)System.Enum.Parse(typeof(InviteDataType), dataType);
            _idObjectInvited = idObjectInvited;
            _nameObjectInvited = nameObjectInvited;

            _currentPage = 0;
            _hasMoreData = true;
            // Cleared so that the FetchNextPage call below is not blocked by a flag left over from
            // an earlier session.
            _isLoading = false;
            _currentSearchKeyword = string.Empty;
            _inputFieldSearch.text = string.Empty;

            _scrollerListFriends.Delegate = this;
            FetchNextPage();
        }

        /// <summary>
        /// This method is async void, so callers fire and forget it and exceptions are caught
        /// inside. The _isLoading and _hasMoreData guard means scroll events request at most one
        /// page at a time, and none after the last page.
        /// </summary>
        private async void FetchNextPage()
        {
            if (_isLoading || !_hasMoreData) return;
            _isLoading = true;

            try
            {
                // Example: after two pages _currentPage is 2, so the request asks for 20 items
                // starting at offset 40.
                var offset = _currentPage * PageSize;

                var response = await _friendServiceClient.GetListFriendsAsync(
                    "all",
                    PageSize,
                    offset
                );

                // After the await, the component may have been destroyed (Unity's overloaded ==
                // makes this == null true) or hidden; in either case further loads are stopped and
                // the lists are left untouched.
                if (this == null || !gameObject.activeInHierarchy)
                {
                    _hasMoreData = false;
                    return;
                }

                if (response?.Data?.Items != null)
                {
                    var items = response.Data.Items;

                    // The new page is appended first and the filter is rebuilt afterwards, so an
                    // active search also applies to the new items.
                    _masterFriendList.AddRange(items);
                    ApplySearchFilter();

                    // A short page marks the end. For example, a page of 7 items stops further
                    // fetching. A full last page keeps _hasMoreData true until the next request
                    // comes back empty.
                    if (items.Count < PageSize)
                        _hasMoreData = false;

                    _currentPage++;
                    // ApplySearchFilter has already reloaded the scroller, but that ran before
                    // _hasMoreData changed; this reload lets the row count drop the placeholder
                    // row.
                    _scrollerListFriends.ReloadData();
                }
                else
                {
                    _hasMoreData = false;
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"[InviteFriendPopup] Error loading friends: {ex}");
                _hasMoreData = false;
                // Reloads so that the row count drops the placeholder row now that _hasMoreData is
                // false.
                _scrollerListFriends.ReloadData();
            }
            finally
            {
                // Runs on every path, including the early return, so a later Show or scroll can
                // fetch again.
                _isLoading = false;
            }
        }

        private void OnScrollerScrolled(
            EnhancedScroller scroller,
            Vector2 val,
            float scrollPosition)
        {
            // Scroll events can still arrive while the popup is being torn down; these checks keep
            // them from starting a fetch.
            if (this == null || scroller == null || !gameObject.activeInHierarchy) return;

            if (!_hasMoreData || _isLoading)
                return;

            // For horizontal scrolling, a position of 0.96 triggers a load. For vertical scrolling
            // the comparison is reversed, so 0.03 triggers a load and 0.5 does not.
            var endThreshold =
                scroller.scrollDirection ==
                EnhancedScroller.ScrollDirectionEnum.Horizontal
                    ? 0.95f
                    : 0.05f;

            var normalizedPosition =
                scroller.NormalizedScrollPosition;

            // Because && binds tighter than ||, this reads as (horizontal and at least 0.95) or
            // (vertical and at most 0.05).
            var shouldLoadMore =
                scroller.scrollDirection ==
                    EnhancedScroller.ScrollDirectionEnum.Horizontal &&
                normalizedPosition >= endThreshold
                ||
                scroller.scrollDirection ==
                    EnhancedScroller.ScrollDirectionEnum.Vertical &&
                normalizedPosition <= endThreshold;

            if (shouldLoadMore)
            {
                FetchNextPage();
            }
        }

        /// <summary>
        /// Focusing the field opens the on-screen keyboard. The handler is removed before it is
        /// added, so repeated focus leaves exactly one subscription.
        /// </summary>
        private void OnSelectedInputFieldSearch(string arg0)
        {
            _screenManager.ShowKeyboardScreen(_inputFieldSearch, KeyboardScreen.TypeKeyboard.Normal);
            KeyboardScreen.Instance.OnTextSubmitted -= OnSearchSubmitted;
            KeyboardScreen.Instance.OnTextSubmitted += OnSearchSubmitted;
        }

        private void OnSearchSubmitted(object sender, EventArgs e)
        {
            // The keyboard passes the submitted text as the sender. Its ToString result is
            // trimmed, and null becomes empty, which clears the filter.
            var keyword = sender?.ToString()?.Trim() ?? string.Empty;
            _inputFieldSearch.text = keyword;
            // Lower-cased once here, so matching against lower-cased nicknames ignores case; for
            // example, "Ann" matches "ANNA".
            _currentSearchKeyword = keyword.ToLowerInvariant();
            ApplySearchFilter();
        }

        /// <summary>
        /// Rebuilds _displayedFriends from the full list each time, so widening or clearing the
        /// search brings back hidden friends. While a search is active, friends with no nickname
        /// are excluded. The match is a substring match, not a prefix match.
        /// </summary>
        private void ApplySearchFilter()
        {
            if (string.IsNullOrWhiteSpace(_currentSearchKeyword))
            {
                _displayedFriends.Clear();
                _displayedFriends.AddRange(_masterFriendList);
            }
            else
            {
                var keyword = _currentSearchKeyword;
                _displayedFriends.Clear();
                _displayedFriends.AddRange(_masterFriendList.Where(f =>
                    !string.IsNullOrEmpty(f.NickName) && f.NickName.ToLowerInvariant().Contains(keyword)));
            }

            _scrollerListFriends.ReloadData();
        }

        // =========================================================
        // ENHANCED SCROLLER IMPLEMENTATIONS
        // =========================================================
        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            // Returns a row count, not a friend count, and guards against a zero row width before
            // dividing.
            if (_displayedFriends == null || _itemsPerRow == 0) return 0;

            // Example: 9 friends at 4 per row gives ceil(2.25) = 3 rows.
            var totalRows = Mathf.CeilToInt((float)_displayedFriends.Count / _itemsPerRow);

            // Adds one extra row while more pages remain, so 9 friends with more to load give 4
            // rows; that last row's first index, 12, lies past the 9 friends.
            if (_hasMoreData)
            {
                totalRows += 1;
            }

            return totalRows;
        }

        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            return _cellViewSize;
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            // Converts a row index to a friend index; for example, row 2 starts at friend 8.
            var firstIndex = dataIndex * _itemsPerRow;

            // The scroller recycles views from the prefab. The cast gives null if the view is not
            // an InviteFriendItemCellView, and that null is returned unchanged.
            var cellView = scroller.GetCellView(_inviteFriendCellViewVerticalPrefab) as InviteFriendItemCellView;

            if (cellView != null)
            {
                // The row receives the whole filtered list and its start index rather than a
                // slice; OnFriendSelected is its click callback.
                cellView.SetData(_displayedFriends, firstIndex, OnFriendSelected);
            }

            return cellView;
        }

        /// <summary>
        /// Builds a confirm popup whose title, text and action depend on CurrentDataType. The
        /// action closures capture this friend, so the invite goes to the friend picked here even
        /// if the list changes before confirmation.
        /// </summary>
        private void OnFriendSelected(InviteFriendItemColCellView colCellView)
        {
            var friend = colCellView.FriendDataSelect;
            if (friend == null) return;

            var title = "";
            var description = "";
            Func<Task> onConfirmAction = null;

            // A data type outside these three cases leaves onConfirmAction null, and no popup is
            // shown.
            switch (CurrentDataType)
            {
                case InviteDataType.Avatar:
                    title = _localizationManager.GetLocalizedText(INVITE_TO_AVATAR_TITLE);
                    description = _localizationManager.GetLocalizedText(INVITE_TO_AVATAR_MESSAGE);
                    // For avatars, the id given to Show is used as the share id.
                    onConfirmAction = () => ShareAvatarToFriendAsync(_idObjectInvited, friend.UserId);
                    break;
                case InviteDataType.World:
                    title = _localizationManager.GetLocalizedText(INVITE_TO_WORLD_TITLE);
                    description = _localizationManager.GetLocalizedText(INVITE_TO_WORLD_MESSAGE);
                    onConfirmAction = () => InviteFriendToWorldAsync(friend.UserId);
                    break;
                case InviteDataType.Event:
                    title = _localizationManager.GetLocalizedText(INVITE_TO_EVENT_TITLE);
                    description = _localizationManager.GetLocalizedText(INVITE_TO_EVENT_MESSAGE);
                    onConfirmAction = () => Task.CompletedTask;
                    break;
            }

            if (onConfirmAction != null)
                ShowConfirmPopup(title, description, _spritePopupConfirm, onConfirmAction);
        }

        /// <summary>
        /// Validates the ids, sends the invite, and ends each path by showing a warning, success or
        /// error alert.
        /// </summary>
        private async Task InviteFriendToWorldAsync(string userId)
        {
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(_idObjectInvited))
            {
                await ShowAlertDialogPopupMessage(
                    AlertType.Warning,
                    _localizationManager.GetLocalizedText(INVITE_INVALID_DATA_TITLE),
                    _localizationManager.GetLocalizedText(INVITE_INVALID_DATA_MESSAGE));
                return;
            }

            try
            {
                ApiResponse<object> response;
                // If the target is the world the player is in now, the invite goes to the current
                // session by name; otherwise it is sent with the world id.
                if (_clienDataStorage.GetCurrentWorld()?.WorldId == _idObjectInvited)
                {
                    response = await _interactionService.InviteUserToWorldAsync(
                        userId,
                        _clientRunner.GetCurrentSessionName(),
                        _nameObjectInvited
                    );
                }
                else
                {
                    response = await _interactionService.InviteUserToWorldExperienceAsync(
                        userId,
                        _idObjectInvited,
                        _nameObjectInvited
                    );
                }

                // Counts as success only when Status equals "success", ignoring case; a null
                // response or a null status counts as failure.
                if (response != null &&
                    response.Status?.Equals("success", StringComparison.OrdinalIgnoreCase) == true)
                {
                    await ShowAlertDialogPopupMessage(
                        AlertType.Success,
                        _localizationManager.GetLocalizedText(INVITE_SUCCESS_TITLE),
                        string.Format(_localizationManager.GetLocalizedText(INVITE_SUCCESS_MESSAGE),
                            _nameObjectInvited));

                    Debug.Log($"[InviteFriend] Successfully invited {userId} to \"{_nameObjectInvited}\"");
                }
                else
                {
                    var errorMessage =
                        _localizationManager.GetLocalizedText(INVITE_FAILED_MESSAGE);

                    // The error is read as a JSON object with a "message" field; any other shape
                    // keeps the localized default text.
                    if (response?.Error != null)
                    {
                        var msg = (response.Error as JObject)?["message"]?.ToString();

                        if (!string.IsNullOrEmpty(msg))
                        {
                            // A server message reporting a unique-constraint violation on
                            // idx_invitations_unique_active is replaced by a duplicate-invite
                            // note; any other message is shown as it is.
                            if (msg.Contains("duplicate key value violates unique constraint") &&
                                msg.Contains("idx_invitations_unique_active"))
                            {
                                errorMessage =
                                    "You have already sent an invitation to this player. Please wait for them to accept, or try again after the invitation expires.";
                            }
                            else
                            {
                                errorMessage = msg;
                            }
                        }
                    }

                    await ShowAlertDialogPopupMessage(
                        AlertType.Error,
                        _localizationManager.GetLocalizedText(INVITE_FAILED_TITLE),
                        errorMessage);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"[InviteFriend] Exception: {ex}");
                await ShowAlertDialogPopupMessage(
                    AlertType.Error,
                    _localizationManager.GetLocalizedText(INVITE_FAILED_TITLE),
                    _localizationManager.GetLocalizedText(INVITE_FAILED_MESSAGE));
            }
        }

        /// <summary>
        /// Shares the avatar with one friend; only a true result from ShareAvatarAsync counts as
        /// success.
        /// </summary>
        private async Task ShareAvatarToFriendAsync(string avatarShareId, string toUserId)
        {
            // When called from OnFriendSelected, avatarShareId is _idObjectInvited, so the first
            // two checks test the same value there.
            if (string.IsNullOrEmpty(_idObjectInvited) || string.IsNullOrEmpty(avatarShareId) || string.IsNullOrEmpty(toUserId))
            {
                await ShowAlertDialogPopupMessage(
                    AlertType.Warning,
                    _localizationManager.GetLocalizedText(INVITE_INVALID_DATA_TITLE),
                    _localizationManager.GetLocalizedText(INVITE_INVALID_DATA_MESSAGE));
                return;
            }

            try
            {
                var response = await _elrenexApi.AvatarServiceClient.ShareAvatarAsync(avatarShareId, toUserId);

                if (response == true)
                {
                    await ShowAlertDialogPopupMessage(
                        AlertType.Success,
                        _localizationManager.GetLocalizedText(INVITE_SUCCESS_TITLE),
                        string.Format(_localizationManager.GetLocalizedText(INVITE_SUCCESS_MESSAGE), _nameObjectInvited));
                }
                else
                {
                    await ShowAlertDialogPopupMessage(
                        AlertType.Error,
                        _localizationManager.GetLocalizedText(INVITE_FAILED_TITLE),
                        _localizationManager.GetLocalizedText(INVITE_FAILED_MESSAGE));
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"[ShareAvatar] Exception: {ex}");
                await ShowAlertDialogPopupMessage(
                    AlertType.Error,
                    _localizationManager.GetLocalizedText(INVITE_FAILED_TITLE),
                    _localizationManager.GetLocalizedText(INVITE_FAILED_MESSAGE));
            }
        }

        /// <summary>
        /// Shows an alert in the center window; CustomTitle falls back to title when none is given.
        /// </summary>
        private async Task ShowAlertDialogPopupMessage(
            AlertType type,
            string title,
            string message,
            string customTitle = null)
        {
            var config = new AlertDialogConfig
            {
                Type = type,
                Title = title,
                Message = message,
                CustomTitle = customTitle ?? title
            };

            await _popupManager.Show<AlertDialogPopup>(_windowManager.GetWindow<CenterWindow>().transform, false,
                config);
        }

        /// <summary>
        /// async void because it is used as a button listener.
        /// </summary>
        private async void OnClickClose()
        {
            await _popupManager.Hide<InviteFriendPopup>();
        }

        /// <summary>
        /// Opens the confirm popup and attaches a one-shot handler to it. The method is async void,
        /// so failures are logged here rather than passed to the caller.
        /// </summary>
        private async void ShowConfirmPopup(string title, string message, Sprite icon, Func<Task> onConfirm)
        {
            // Detaches from any previous popup first, so only the newest choice can trigger an
            // action.
            UnsubscribeConfirmPopup();

            var config = new PopupConfig
            {
                Title = title,
                Message = message,
                Icon = icon
            };

            try
            {
                _activeConfirmPopup = await _popupManager.Show<ProfileConfirmPopup>(
                    _windowManager.GetWindow<CenterWindow>().transform,
                    config: config
                );

                // If no popup is returned, nothing is subscribed and the selection has no effect.
                if (_activeConfirmPopup == null) return;

                // Tạo Async Callback an toàn
                _currentConfirmHandler = async confirmed =>
                {
                    // 1. Hủy subscribe ngay lập tức để tránh kích hoạt 2 lần
                    UnsubscribeConfirmPopup();

                    // 2. Chờ popup ẩn xong
                    await _popupManager.Hide<ProfileConfirmPopup>();

                    // 3. Thực thi hàm logic nếu xác nhận
                    if (confirmed && onConfirm != null)
                    {
                        // An exception from the invite is logged here so it cannot escape the
                        // async lambda.
                        try
                        {
                            // Runs only after the hide has been awaited, so the invite starts
                            // after the confirm popup has been dismissed.
                            await onConfirm();
                        }
                        catch (Exception ex)
                        {
                            Debug.LogError($"Confirm action error: {ex}");
                        }
                    }
                };

                // Subscribed last, once both fields hold this popup and handler pair, which
                // UnsubscribeConfirmPopup relies on.
                _activeConfirmPopup.OnActionConfirm += _currentConfirmHandler;
            }
            catch (Exception ex)
            {
                Debug.LogError($"[InviteFriendPopup] Failed to show confirm popup: {ex}");
                // Clears any partly set popup and handler pair so no stale subscription remains.
                UnsubscribeConfirmPopup();
            }
        }
    }
}
