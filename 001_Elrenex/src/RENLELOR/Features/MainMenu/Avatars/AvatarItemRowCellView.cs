/*
 * Drives one avatar tile in the main-menu avatar grid. SetData hands the tile's grid data and
 * sprites to AvatarItemViewModel and records the row index, and the view model's use, like and
 * invite clicks come back here as events. Use opens a ConfirmPopup and keeps the popup and its
 * handler in fields; on confirmation it asks the avatar service to select the avatar, then stores
 * it in ClientDataStorage and raises CurrentAvatarUsed. Like requests go to the interaction
 * service, and like updates from that service are copied into the view model when their id
 * matches. OnEnable and OnDisable pair every event subscription.
 */
#region

using System;
using Elrenex.Core.Ioc;
using Elrenex.Core;
using Elrenex.Core.Foundation;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Shared.DataStorage;
using Elrenex.Shared.Datas;
using TORREBEX.UI.Features.MainMenu.Datas;
using TORREBEX.UI.Management;
using RENLELOR.Features;
using RENLELOR.Features.Popups;
using Elrenex.Service.Avatar.Types;
using UnityEngine;
using VContainer;
using VContainer.Unity;
using System.Threading.Tasks;
using TORREBEX.UI.Components;
using Elrenex.Core.Localization;
using Elrenex.Service.Interaction;
using RENLELOR.Features.MainMenu.Profiles;

#endregion

namespace RENLELOR.Features.MainMenu.Avatars
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class AvatarItemRowCellView : MonoBehaviour
    {
        /// <summary>
        /// Root of the tile's visible content. SetData hides it when given null data, so an empty
        /// grid slot shows nothing while the cell object stays alive.
        /// </summary>
        [SerializeField]
        private GameObject     _container;

        
        [SerializeField]
        private AvatarItemViewModel _avatarItemViewModel;

        /// <summary>
        /// The hover, selected and normal sprites are only forwarded to the view model's Init,
        /// which swaps between them for pointer and selection state.
        /// </summary>
        [SerializeField]
        private Sprite         _spriteItemHover;

        [SerializeField]
        private Sprite         _spriteItemSelected;

        [SerializeField]
        private Sprite         _spriteItemNormal;

        [Inject]
        private WindowManager               _windowManager;

        [Inject]
        private PopupManager                _popupManager;

        [Inject]
        private ElrenexApi                     _elrenexApi;

        [Inject]
        private ClientDataStorage           _clientDataStorage;

        [Inject]
        private InteractionServiceClient    _interactionServiceClient;

        public AvatarItemViewModel AvatarItemViewModel => _avatarItemViewModel;

        /// <summary>
        /// Public multicast delegate raised only after the service confirms a selection and
        /// ClientDataStorage has been updated; listeners receive the selected response.
        /// </summary>
        public Action<AvatarVersionsResponse> CurrentAvatarUsed;

        /// <summary>
        /// Set from the grid data in SetData and read only to get the avatar id for the invite
        /// popup.
        /// </summary>
        private AvatarVersionsResponse         _avatarData;

        /// <summary>
        /// The ConfirmPopup opened for Use and the handler attached to it. Both are kept so the
        /// handler can be detached on a result, on a new click, or on disable.
        /// </summary>
        private ConfirmPopup _activeConfirmPopup;
        private Action<bool> _currentConfirmHandler;

        /// <summary>
        /// Callback from the owning grid, replaced on each SetData and cleared on disable and
        /// destroy; it receives this cell, not the selection flag.
        /// </summary>
        public AvatarSelectedDelegate selected;
        
        /// <summary>
        /// Row index from the last SetData, also used in the GameObject's name.
        /// </summary>
        public int    DataIndex { get; private set; }
        
        /// <summary>
        /// Relies on the injected interaction client and the serialized view model being set before
        /// the first enable; each += here has a matching -= in OnDisable.
        /// </summary>
        private void OnEnable()
        {
            _avatarItemViewModel.OnClickUseItem += OnListenerClickUseItem;
            _avatarItemViewModel.OnClickLike += OnListenerClickLikeItem;
            _avatarItemViewModel.OnClickInvite += OnListenerClickInvite;
            _interactionServiceClient.OnAvatarStatsUpdated += OnAvatarLikeStatusHasChanged;
        }

        /// <summary>
        /// Every enabled cell receives every stats update, so the id check limits changes to the
        /// matching tile. The response is the same object as the view model's grid data, so its
        /// like fields change along with the bound IsLikeStatus and FavoriteCount; for example,
        /// TotalLikes 12 shows as "12".
        /// </summary>
        private void OnAvatarLikeStatusHasChanged(AvatarStats stats)
        {
            if (_avatarItemViewModel.AvatarVersionsResponse != null && _avatarItemViewModel.AvatarVersionsResponse.id == stats.Id)
            {
                _avatarItemViewModel.AvatarVersionsResponse.userLiked = stats.IsLiked;
                _avatarItemViewModel.AvatarVersionsResponse.likedCount = stats.TotalLikes;
                _avatarItemViewModel.IsLikeStatus = stats.IsLiked;
                _avatarItemViewModel.FavoriteCount = stats.TotalLikes.ToString();
            }
        }

        /// <summary>
        /// The bool argument is ignored.
        /// </summary>
        private void OnListenerClickInvite(bool obj)
        {
            ShowInviteFriendPopup();
        }
        
        /// <summary>
        /// Set just before the popup is shown and cleared in finally, so a second invite click
        /// while the Show call is still awaited returns at once.
        /// </summary>
        private bool _isShowingInvitePopup = false;
        
        private async void ShowInviteFriendPopup()
        {
            // Prevent multiple popups from being shown simultaneously
            if (_isShowingInvitePopup)
            {
                return;
            }
            
            try
            {
                // The id comes from _avatarData, so SetData must already have supplied data;
                // otherwise the exception is caught and logged below.
                var shareBodyData = new AvatarInviteBody
                {
                    ShareAvatarId = _avatarData.id
                };
                var popupConfig = new PopupConfig
                {
                    Title = "Avatar",
                    Content = shareBodyData,
                };
                _isShowingInvitePopup = true;
                await _popupManager.Show<InviteFriendPopup>(_windowManager.GetWindow<CenterWindow>().transform, false, popupConfig);

            }
            catch (Exception ex)
            {
                Debug.LogError($"Failed to show invite friend popup: {ex.Message}");
            }
            finally
            {
                // Runs on both success and failure, so an exception never leaves the guard stuck
                // at true.
                _isShowingInvitePopup = false;
            }
        }

        /// <summary>
        /// Does not change the view model itself; the displayed like state changes only when
        /// OnAvatarStatsUpdated delivers stats for this id.
        /// </summary>
        private async void OnListenerClickLikeItem(bool obj)
        {
            if (_avatarItemViewModel?.AvatarVersionsResponse == null)
                return;

            await _interactionServiceClient.ToggleLikeOptimisticAsync(
                "avatar",
                _avatarItemViewModel.AvatarVersionsResponse.id);
        }
        
        /// <summary>
        /// Shows an AlertDialogPopup in the CenterWindow; when no custom title is given, the plain
        /// title is used for both.
        /// </summary>
        private async Task ShowAlertDialogPopupMessage(AlertType type,
                                                       string     title,
                                                       string     message,
                                                       string     customTitle = null)
        {

            var alertConfig = new AlertDialogConfig
            {
                Type = type,
                Title = title,
                Message = message,
                CustomTitle = customTitle ?? title,
            };
            await _popupManager.Show<AlertDialogPopup>(_windowManager.GetWindow<CenterWindow>().transform, false, alertConfig);
        }

        /// <summary>
        /// Detaches any earlier confirm handler, awaits the ConfirmPopup, then attaches a new
        /// handler that forwards the user's answer to HandleConfirmPopupResult.
        /// </summary>
        private async void OnListenerClickUseItem(bool obj)
        {
            // Exceptions are caught and logged here because an async void handler has no caller to
            // receive them. The null check below also catches a destroyed view model, because
            // Unity's == treats destroyed objects as null.
            try
            {
                // Kiểm tra nếu component đã bị destroy
                if (_avatarItemViewModel == null)
                {
                    Debug.LogError("[Avatar] _avatarItemViewModel is null when trying to use item");
                    return;
                }

                var config = new PopupConfig()
                {
                    Message = $"Are you sure you want to use avatar: {_avatarItemViewModel.Name}"
                };

                // Unsubscribe handler cũ nếu có
                UnsubscribeCurrentConfirmHandler();

                // Awaited before the handler is attached, so a result is only handled for a popup
                // that actually opened.
                _activeConfirmPopup = await _popupManager.Show<ConfirmPopup>(_windowManager.GetWindow<CenterWindow>().transform, false, config);

                // Kiểm tra nếu popup không show được
                if (_activeConfirmPopup == null)
                {
                    Debug.LogWarning("[Avatar] Failed to show ConfirmPopup");
                    return;
                }

                // Tạo handler mới và lưu reference
                _currentConfirmHandler = (isConfirm) =>
                {
                    // The lambda reads the field when it runs, so it passes whatever view model
                    // the cell holds at confirm time.
                    HandleConfirmPopupResult(isConfirm, _avatarItemViewModel);
                };

                _activeConfirmPopup.OnActionConfirm += _currentConfirmHandler;
            }
            catch (Exception ex)
            {
                Debug.LogError($"[Avatar] Exception in OnListenerClickUseItem: {ex}");
            }
        }

        /// <summary>
        /// Detaching first means a second OnActionConfirm from the same popup does nothing. Both
        /// confirm and cancel hide the popup; on confirm the selection is started without awaiting,
        /// so hiding does not wait for the server reply.
        /// </summary>
        private void HandleConfirmPopupResult(bool isConfirm, AvatarItemViewModel avatarItemViewModel)
        {
            // Unsubscribe handler trước khi xử lý để tránh memory leak
            UnsubscribeCurrentConfirmHandler();

            // Kiểm tra nếu avatarItemViewModel đã bị destroy
            if (avatarItemViewModel == null)
            {
                Debug.LogError("[Avatar] avatarItemViewModel is null in confirm handler");
                HideConfirmPopupSafely();
                return;
            }

            if (isConfirm)
            {
                ProcessSelectAvatarAsync(avatarItemViewModel);
            }
            else
            {
                Debug.Log($"[Avatar] User cancelled using avatar: {avatarItemViewModel.Name}");
            }

            // Hide popup an toàn
            HideConfirmPopupSafely();
        }

        /// <summary>
        /// Only a true result from SelectAvatarAsync changes state. Storage is written before
        /// CurrentAvatarUsed fires, so listeners reading ClientDataStorage.CurrentAvatar already
        /// see the new avatar. Other tiles compute IsCurrent in their Init, so they change only
        /// when re-initialized; false results and exceptions are just logged.
        /// </summary>
        private async Task ProcessSelectAvatarAsync(AvatarItemViewModel avatarItemViewModel)
        {
            try
            {
                var response = avatarItemViewModel.AvatarVersionsResponse;
                if (response == null)
                {
                    Debug.LogError("[Avatar] AvatarVersionsResponse is null");
                    return;
                }

                bool result = await _elrenexApi.AvatarServiceClient.SelectAvatarAsync(response);

                if (result)
                {
                    _clientDataStorage.CurrentAvatar = response;
                    CurrentAvatarUsed?.Invoke(response);
                }
                else
                {
                    Debug.LogError($"[Avatar] Failed to select avatar: {avatarItemViewModel.Name}");
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"[Avatar] Exception when selecting avatar {avatarItemViewModel.Name}: {ex}");
            }
        }

        /// <summary>
        /// Hides the ConfirmPopup by type rather than by instance. The field is cleared only after
        /// Hide completes; if Hide throws, the field stays set and the exception is logged.
        /// </summary>
        private async Task HideConfirmPopupSafely()
        {
            try
            {
                if (_activeConfirmPopup != null)
                {
                    await _popupManager.Hide<ConfirmPopup>();
                    _activeConfirmPopup = null;
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[Avatar] Exception when hiding ConfirmPopup: {ex}");
            }
        }

        /// <summary>
        /// Does nothing unless both a popup and a handler are held. It clears the handler but keeps
        /// the popup reference, so HideConfirmPopupSafely can still close the popup.
        /// </summary>
        private void UnsubscribeCurrentConfirmHandler()
        {
            if (_activeConfirmPopup != null && _currentConfirmHandler != null)
            {
                _activeConfirmPopup.OnActionConfirm -= _currentConfirmHandler;
                _currentConfirmHandler = null;
            }
        }

        /// <summary>
        /// Null gridData hides the container but keeps the previous _avatarData and view model
        /// state; the index and name are set in both cases. For example, SetData(3, data, cb)
        /// renames the object to "[AvatarItemRowCellView] 3".
        /// </summary>
        public void SetData(int dataIndex, AvatarGridData gridData, AvatarSelectedDelegate selected)
        {
            this.selected = selected;
            _container.SetActive(gridData != null);
            if (gridData != null)
            {
                _avatarData = gridData;
                // OnViewModelSelected becomes the view model's Selected callback, which routes
                // tile clicks back to the grid through selected.
                _avatarItemViewModel.Init(gridData, _spriteItemSelected, _spriteItemNormal, _spriteItemHover, OnViewModelSelected);
            }

            DataIndex = dataIndex;
            name      = "[AvatarItemRowCellView] " + DataIndex;
        }

        /// <summary>
        /// The flag is dropped; the grid receives this cell and can read DataIndex or
        /// AvatarItemViewModel from it.
        /// </summary>
        private void OnViewModelSelected(bool isSelected)
        {
            selected?.Invoke(this);
        }

        /// <summary>
        /// Unlike UnsubscribeCurrentConfirmHandler, this also forgets the popup, so a later
        /// HideConfirmPopupSafely call finds nothing to close.
        /// </summary>
        private void OnDisable()
        {
            _avatarItemViewModel.OnClickUseItem -= OnListenerClickUseItem;
            _avatarItemViewModel.OnClickLike -= OnListenerClickLikeItem;
            _avatarItemViewModel.OnClickInvite -= OnListenerClickInvite;
            _interactionServiceClient.OnAvatarStatsUpdated -= OnAvatarLikeStatusHasChanged;

            // Unsubscribe confirm popup handler để tránh memory leak
            if (_activeConfirmPopup != null && _currentConfirmHandler != null)
            {
                _activeConfirmPopup.OnActionConfirm -= _currentConfirmHandler;
                _activeConfirmPopup = null;
                _currentConfirmHandler = null;
            }

            selected = null;
        }

        /// <summary>
        /// Drops the reference to the grid's callback when the cell is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            selected = null;
        }
    }
}
