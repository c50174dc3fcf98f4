/*
 * Runs the friend, follow, block and join-world actions offered by profile headers and friend list
 * items, each behind a confirmation popup. Every social action goes through ShowConfirmPopup,
 * which shows a ProfileConfirmPopup and, when the user confirms, runs an async callback that calls
 * the friend, interaction or profile service. The callback then reports the outcome through
 * ShowAlertSuccess or ShowAlertError, which also raise OnActionComplete, and updates view model
 * state such as FriendType and the button flags. The shown popup and its handler are kept in
 * shared fields so that OnDisable can unsubscribe them. Joining a friend's world fetches the
 * world, asks for confirmation, swaps the main menu for a loading screen, sends the join request
 * and waits for one ClientRunner.OnServerChanged callback to record the world and hide the loading
 * screen.
 */
using System;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Newtonsoft.Json;
using Elrenex._App.Shared.Datas.ProfileAPI;
using Elrenex.Api.Auth;
using Elrenex.Api.User;
using Elrenex.Core.Ioc;
using Elrenex.Core.Localization.Runtime;
using Elrenex.Core.Networking.GraphQL;
using Elrenex.Features.Client.Runner;
using Elrenex.Service.Profile;
using Elrenex.Service.Worlds;
using Elrenex.Shared.DataStorage;
using Elrenex.Shared.Datas;
using TORREBEX.UI;
using TORREBEX.UI.Components;
using TORREBEX.UI.Features.Common;
using TORREBEX.UI.Management;
using RENLELOR.Example;
using RENLELOR.Features.Loading;
using RENLELOR.Features.MainMenu.Socials;
using RENLELOR.Features.Popups;
using Elrenex.Service.Interaction;
using UnityEngine;
using VContainer;
using Object = UnityEngine.Object;

namespace RENLELOR.Features.MainMenu.Profiles
{
    /// <summary>
    /// The [Inject] fields below are filled by the VContainer container. The localization manager
    /// is not injected: Awake takes it from its singleton.
    /// </summary>
    [Injectable(Scope.CLIENT_ROOT)]
    public class FriendActionController : MonoBehaviour
    {
        /// <summary>
        /// Parent transform for the AlertPopup instances that ShowAlertSuccess and ShowAlertError
        /// show.
        /// </summary>
        [SerializeField]
        private Transform _transformAlert;

        /// <summary>
        /// Icon of the green success alert. _spriteAlertError is the icon of the red error alert.
        /// </summary>
        [Header("Alert Sprites")]
        [SerializeField]
        private Sprite _spriteAlertSuccess;

        [SerializeField]
        private Sprite _spriteAlertError;

        [SerializeField]
        private Sprite _spritePopupBlock;

        /// <summary>
        /// Confirm-popup icon for unfriending from a profile header. List items supply their own
        /// sprites through the view model.
        /// </summary>
        [SerializeField]
        private Sprite _spritePopupUnFriend;

        /// <summary>
        /// Confirm-popup icon for most profile-header actions: add, accept, reject, cancel, follow,
        /// unfollow, block and unblock.
        /// </summary>
        [SerializeField]
        private Sprite _spritePopupResponse;

        [Inject]
        private FriendServiceClient _friendServiceClient;

        [Inject]
        private ScreenManager _screenManager;

        [Inject]
        private PopupManager _popupManager;

        [Inject]
        private WindowManager _windowManager;

        [Inject]
        private ProfileServiceClient _profileServiceClient;

        [Inject]
        private InteractionServiceClient _interactionServiceClient;

        [Inject]
        private JoinWorldRequester _joinWorldRequester;

        [Inject]
        private ClientDataStorage _clientDataStorage;

        [Inject]
        private WorldServiceClient _worldServiceClient;

        /// <summary>
        /// Raised with true at the start of every success alert and with false after an error alert
        /// has been shown. The ProfileData argument is non-null only for header block and unblock,
        /// so subscribers must allow for null.
        /// </summary>
        public Action<bool, ProfileData> OnActionComplete;

        /// <summary>
        /// Set in Awake. Nearly every action reads it without a null check, so the public methods
        /// must not be called before Awake has run.
        /// </summary>
        private LocalizationManager _localizationManager;

        /// <summary>
        /// The ProfileConfirmPopup currently shown by ShowConfirmPopup. It is cleared as soon as
        /// its handler fires or the controller is disabled.
        /// </summary>
        private ProfileConfirmPopup _activeConfirmPopup;
        /// <summary>
        /// The handler attached to whichever confirm popup was opened last. The profile popups and
        /// the join-world popup both store their handler here, so opening one replaces the
        /// reference to the other's handler.
        /// </summary>
        private Action<bool> _currentConfirmHandler;

        // Thêm các constants cho translation keys
        private const string ACCEPT_FRIEND_REQUEST_TITLE_KEY = "AcceptFriendRequestTitle";
        private const string ACCEPT_FRIEND_REQUEST_MESSAGE_KEY = "AcceptFriendRequestMessage";
        private const string REJECT_FRIEND_REQUEST_TITLE_KEY = "RejectFriendRequestTitle";
        private const string REJECT_FRIEND_REQUEST_MESSAGE_KEY = "RejectFriendRequestMessage";
        private const string BLOCK_USER_TITLE_KEY = "BlockUserTitle";
        private const string BLOCK_USER_MESSAGE_KEY = "BlockUserMessage";
        private const string UNBLOCK_USER_TITLE_KEY = "UnblockUserTitle";
        private const string UNBLOCK_USER_MESSAGE_KEY = "UnblockUserMessage";
        private const string UNFRIEND_TITLE_KEY = "UnfriendTitle";
        private const string UNFRIEND_MESSAGE_KEY = "UnfriendMessage";
        private const string CANCEL_FRIEND_REQUEST_TITLE_KEY = "CancelFriendRequestTitle";
        private const string CANCEL_FRIEND_REQUEST_MESSAGE_KEY = "CancelFriendRequestMessage";
        private const string FOLLOW_USER_TITLE_KEY = "FollowUserTitle";
        private const string FOLLOW_USER_MESSAGE_KEY = "FollowUserMessage";
        private const string UNFOLLOW_USER_TITLE_KEY = "UnFollowUserTitle";
        private const string UNFOLLOW_USER_MESSAGE_KEY = "UnFollowUserMessage";
        private const string FRIEND_REQUEST_SENT_SUCCESS_KEY = "FriendRequestSentSuccess";
        private const string FRIEND_REQUEST_ACCEPTED_SUCCESS_KEY = "FriendRequestAcceptedSuccess";
        private const string FRIEND_REQUEST_REJECTED_SUCCESS_KEY = "FriendRequestRejectedSuccess";
        private const string USER_BLOCKED_SUCCESS_KEY = "UserBlockedSuccess";
        private const string USER_UNBLOCKED_SUCCESS_KEY = "UserUnblockedSuccess";
        private const string USER_FOLLOW_SUCCESS_KEY = "UserFollowSuccess";
        private const string USER_UNFOLLOW_SUCCESS_KEY = "UserUnFollowSuccess";
        private const string USER_UNFRIENDED_SUCCESS_KEY = "UserUnfriendedSuccess";
        private const string FRIEND_REQUEST_CANCELLED_SUCCESS_KEY = "FriendRequestCancelledSuccess";
        private const string FRIEND_REQUEST_FAILED_ERROR_KEY = "FriendRequestFailedError";
        private const string FRIEND_REQUEST_ACCEPT_FAILED_ERROR_KEY = "FriendRequestAcceptFailedError";
        private const string FRIEND_REQUEST_REJECT_FAILED_ERROR_KEY = "FriendRequestRejectFailedError";
        private const string FRIEND_ERROR_KEY = "FriendError";
        private const string BLOCK_USER_FAILED_ERROR_KEY = "BlockUserFailedError";
        private const string UNBLOCK_USER_FAILED_ERROR_KEY = "UnblockUserFailedError";
        private const string FOLLOW_USER_FAILED_ERROR_KEY = "FollowUserFailedError";
        private const string UNFOLLOW_USER_FAILED_ERROR_KEY = "UnFollowUserFailedError";
        private const string UNFRIEND_USER_FAILED_ERROR_KEY = "UnfriendUserFailedError";
        private const string CANCEL_FRIEND_REQUEST_FAILED_ERROR_KEY = "CancelFriendRequestFailedError";

        /// <summary>
        /// ConfirmPopup for joining a friend's world, tracked separately from the profile confirm
        /// popup because it is a different popup type.
        /// </summary>
        private ConfirmPopup _joinWorldConfirmPopup;
        /// <summary>
        /// Kept so that a handler already attached to ClientRunner.OnServerChanged can be removed,
        /// both before a new one is added and on disable. Without this, handlers would stack and
        /// each join would record the world several times.
        /// </summary>
        private Action<bool> _serverChangedHandler;

        private void Awake()
        {
            _localizationManager = LocalizationManager.Instance;
        }

        /// <summary>
        /// Detaches every pending handler, so that popup confirmations or server-change
        /// notifications arriving while disabled do not run callbacks that touch this controller.
        /// </summary>
        private void OnDisable()
        {
            if (_activeConfirmPopup != null && _currentConfirmHandler != null)
            {
                _activeConfirmPopup.OnActionConfirm -= _currentConfirmHandler;
                _activeConfirmPopup = null;
                _currentConfirmHandler = null;
            }
            
            // The first block clears _currentConfirmHandler. This block therefore only detaches
            // the join-world handler when no profile confirm popup was being tracked at the same
            // time.
            if (_joinWorldConfirmPopup != null && _currentConfirmHandler != null)
            {
                _joinWorldConfirmPopup.OnActionConfirm -= _currentConfirmHandler;
                _joinWorldConfirmPopup = null;
                _currentConfirmHandler = null;
            }
            
            // OnServerChanged is reached through the ClientRunner type rather than an instance, so
            // a handler left attached would keep calling back into this controller.
            if (_serverChangedHandler != null)
            {
                ClientRunner.OnServerChanged -= _serverChangedHandler;
                _serverChangedHandler = null;
            }
        }

        /// <summary>
        /// Header version of add friend. Confirming sends an invite and, on success, marks the
        /// header as "FriendRequestUser". Failure, an exception or a cancel resets the button text
        /// to "AddFriend". Every one of these paths sets IsAddFriendButtonStatus back to true.
        /// </summary>
        public async void ProcessAddFriend(ProfileHeaderViewModel profileHeaderViewModel)
        {
            var titleAddFriend = _localizationManager.GetLocalizedText("Sent Request Add Friend");
            var messageAddFriend = _localizationManager.GetLocalizedText("Do you want to add friend!");
            ShowConfirmPopup(titleAddFriend, messageAddFriend, _spritePopupResponse,
                onConfirmAction: async () =>
                {
                    try
                    {
                        // The first argument is passed as an empty string, and the target is the
                        // profile's UserId.
                        var response = await _friendServiceClient.SendInviteFriendRequest("", profileHeaderViewModel.ProfileData.UserId);
                        // Both a null response and a response with IsSuccess false are treated as
                        // failure.
                        if (response != null && response.IsSuccess)
                        {
                            ShowAlertSuccess(
                                _localizationManager.GetLocalizedText(FRIEND_REQUEST_SENT_SUCCESS_KEY),
                                null
                            );
                            profileHeaderViewModel.FriendType = "FriendRequestUser";
                        }
                        else
                        {
                            ShowAlertError(_localizationManager.GetLocalizedText(FRIEND_REQUEST_FAILED_ERROR_KEY), null);
                            profileHeaderViewModel.ActionButtonText = "AddFriend";
                        }
                    }
                    catch (Exception)
                    {
                        // Exceptions are handled here, not left to ShowConfirmPopup, so the button
                        // text is reset as well as the generic error being avoided.
                        ShowAlertError(_localizationManager.GetLocalizedText(FRIEND_REQUEST_FAILED_ERROR_KEY), null);
                        profileHeaderViewModel.ActionButtonText = "AddFriend";
                    }
                    finally
                    {
                        // Runs after success, failure and exceptions alike, so the add button is
                        // re-enabled whatever the outcome.
                        profileHeaderViewModel.IsAddFriendButtonStatus = true;
                    }
                },
                onCancelAction: async () =>
                {
                    profileHeaderViewModel.ActionButtonText = "AddFriend";
                    profileHeaderViewModel.IsAddFriendButtonStatus = true;
                });
        }

        /// <summary>
        /// Both onCancel and onComplete set IsResponseButtonsStatus to true. The accept/reject
        /// buttons therefore come back whether the user dismisses the popup or the request
        /// finishes. Because onComplete sits in a finally, this also holds for a null response or a
        /// thrown exception.
        /// </summary>
        public void ProcessAcceptFriendRequest(ProfileHeaderViewModel profileHeaderViewModel)
        {
            AcceptFriendRequestInternal(profileHeaderViewModel.ProfileData.UserId, profileHeaderViewModel.InvitationId, _spritePopupResponse,
                onSuccess: () =>
                {
                    profileHeaderViewModel.FriendType = "FriendUser";
                },
                onCancel: () =>
                {
                    profileHeaderViewModel.IsResponseButtonsStatus = true;
                },
                onComplete: () =>
                {
                    profileHeaderViewModel.IsResponseButtonsStatus = true;
                }
            );
        }

        /// <summary>
        /// Mirror of the accept flow. A successful reject turns the header back into
        /// "StrangerUser", and the response buttons are re-enabled on cancel and on completion.
        /// </summary>
        public void ProcessRejectFriendRequest(ProfileHeaderViewModel profileHeaderViewModel)
        {
            RejectFriendRequestInternal(profileHeaderViewModel.ProfileData.UserId, profileHeaderViewModel.InvitationId, _spritePopupResponse,
                onSuccess: () =>
                {
                    profileHeaderViewModel.FriendType = "StrangerUser";
                },
                onCancel: () =>
                {
                    profileHeaderViewModel.IsResponseButtonsStatus = true;
                },
                onComplete: () =>
                {
                    profileHeaderViewModel.IsResponseButtonsStatus = true;
                }
            );
        }

        /// <summary>
        /// No cancel callback is passed, so dismissing the popup leaves the header state unchanged.
        /// </summary>
        public void ProcessUnfriend(ProfileHeaderViewModel profileHeaderViewModel)
        {
            UnfriendUser(profileHeaderViewModel.ProfileData.UserId, _spritePopupUnFriend,
                onSuccess: () =>
                {
                    profileHeaderViewModel.FriendType = "StrangerUser";
                });
        }

        public void ProcessCancelFriendRequest(ProfileHeaderViewModel profileHeaderViewModel)
        {
            // This overload passes InvitationId, as the list overload does.
            // CancelFriendRequestInternal treats the value as an invitation id.
            CancelFriendRequestInternal(profileHeaderViewModel.InvitationId, _spritePopupResponse,
                onSuccess: () =>
                {
                    profileHeaderViewModel.FriendType = "StrangerUser";
                }
            );
        }

        /// <summary>
        /// Follow and unfollow change no view model state. Their only visible effect is the alert
        /// and the OnActionComplete event it raises.
        /// </summary>
        public void ProcessFollowUser(ProfileHeaderViewModel profileHeaderViewModel)
        {
            FollowUserRequestInternal(profileHeaderViewModel.ProfileData.UserId, _spritePopupResponse);
        }

        public void ProcessUnfollowUser(ProfileHeaderViewModel profileHeaderViewModel)
        {
            UnFollowUserRequestInternal(profileHeaderViewModel.ProfileData.UserId, _spritePopupResponse);
        }

        /// <summary>
        /// ProfileData is passed through so that the success alert raises OnActionComplete with
        /// this profile. The header itself is not changed here.
        /// </summary>
        public void ProcessBlockUser(ProfileHeaderViewModel profileHeaderViewModel)
        {
            BlockUserRequestInternal(profileHeaderViewModel.ProfileData.UserId, _spritePopupResponse, profileHeaderViewModel.ProfileData);
        }

        public void ProcessUnBlockUser(ProfileHeaderViewModel profileHeaderViewModel)
        {
            UnBlockUserRequestInternal(profileHeaderViewModel.ProfileData.UserId, _spritePopupResponse, profileHeaderViewModel.ProfileData);
        }
        
        /// <summary>
        /// Overload for callers that hold a ProfileData but no header view model. It behaves the
        /// same as the header overload.
        /// </summary>
        public void ProcessUnBlockUser(ProfileData profileData)
        {
            UnBlockUserRequestInternal(profileData.UserId, _spritePopupResponse, profileData);
        }

        /// <summary>
        /// List-item version of add friend, with the item's own sprite and FriendId converted to a
        /// string. UserType.FriendRequestUser.ToString() yields the enum member name
        /// "FriendRequestUser", the same text the header path assigns as a literal, so both views
        /// store matching FriendType values.
        /// </summary>
        public async void ProcessAddFriend(FriendItemViewModel viewModel)
        {
            // SendFriendRequestAsync is async void, so this method returns as soon as the popup
            // request starts. The update below happens later, inside the callback.
            SendFriendRequestAsync(viewModel.FriendId.ToString(), viewModel.SpritePopupResponse,
                onCompleted: success =>
                {
                    if (success)
                    {
                        // Cập nhật UI state
                        viewModel.FriendType = UserType.FriendRequestUser.ToString();
                    }
                }
            );
        }

        /// <summary>
        /// On success the item becomes "StrangerUser" by the same enum-name rule. There is no
        /// cancel handling.
        /// </summary>
        public void ProcessUnfriend(FriendItemViewModel viewModel)
        {
            UnfriendUser(viewModel.FriendId.ToString(), viewModel.SpritePopupUnFriend,
                onSuccess: () =>
                {
                    viewModel.FriendType = UserType.StrangerUser.ToString();
                }
            );
        }

        public void ProcessUnfollowUser(FriendItemViewModel viewModel)
        {
            UnFollowUserRequestInternal(viewModel.FriendId.ToString(), viewModel.SpritePopupUnFriend);
        }

        /// <summary>
        /// Only onSuccess is passed. Dismissing the popup or getting a null response leaves the
        /// item unchanged, and no button flags are restored.
        /// </summary>
        public void ProcessAcceptFriendRequest(FriendItemViewModel viewModel)
        {
            AcceptFriendRequestInternal(
                viewModel.FriendId.ToString(),
                viewModel.InvitationId,
                viewModel.SpritePopupResponse,
                onSuccess: () =>
                {
                    viewModel.FriendType = UserType.FriendUser.ToString();
                }
            );
        }

        public void ProcessRejectFriendRequest(FriendItemViewModel viewModel)
        {
            RejectFriendRequestInternal(
                viewModel.FriendId.ToString(),
                viewModel.InvitationId,
                viewModel.SpritePopupResponse,
                onSuccess: () =>
                {
                    viewModel.FriendType = UserType.StrangerUser.ToString();
                }
            );
        }

        /// <summary>
        /// The item's InvitationId, not its FriendId, identifies what is cancelled.
        /// </summary>
        public void ProcessCancelFriendRequest(FriendItemViewModel viewModel)
        {
            CancelFriendRequestInternal(
                viewModel.InvitationId,
                viewModel.SpritePopupResponse,
                onSuccess: () =>
                {
                    viewModel.FriendType = UserType.StrangerUser.ToString();
                }
            );
        }

        /// <summary>
        /// Returns immediately. The lookup and the confirmation continue asynchronously in
        /// GetInformationWorldById.
        /// </summary>
        public void ProcessJoinToWorld(string worldIdOnlineFriend)
        {
            GetInformationWorldById(worldIdOnlineFriend);
        }

        /// <summary>
        /// A null or empty id is ignored without any alert. A null lookup result shows an error
        /// alert whose text is passed as-is, without localization.
        /// </summary>
        private async void GetInformationWorldById(string worldId)
        {
            if (string.IsNullOrEmpty(worldId))
            {
                return;
            }

            var result = await _worldServiceClient.GetWorldByID(worldId);
            if (result == null)
            {
                ShowAlertError("Can not get information world!");
                return;
            }
            // The flow continues in OnListenerClickUseItem only when the world was found.
            OnListenerClickUseItem(result);
        }
        
        /// <summary>
        /// Shows a ConfirmPopup whose message ends with the world's metadata name. The handler
        /// detaches itself before acting, so one popup can start at most one join.
        /// </summary>
        private async void OnListenerClickUseItem(WorldData worldData)
        {
            var config = new PopupConfig
            {
                Message = "Are you sure go to the world " + worldData.Metadata.Name,
            };
            _joinWorldConfirmPopup = await _popupManager.Show<ConfirmPopup>(_windowManager.GetWindow<CenterWindow>().transform, false, config, false);
            // Storing the handler in _currentConfirmHandler lets it remove itself and lets
            // OnDisable detach it, but replaces any profile-popup handler reference held there.
            _currentConfirmHandler = (isConfirm) =>
            {
                if (_joinWorldConfirmPopup != null)
                {
                    _joinWorldConfirmPopup.OnActionConfirm -= _currentConfirmHandler;
                }
                OnListenerActionConfirmPopup(isConfirm, worldData);
            };
            _joinWorldConfirmPopup.OnActionConfirm += _currentConfirmHandler;
        }

        /// <summary>
        /// On confirm: hide the main menu, show the loading screen, send the join request, then
        /// wait for the server-change callback. The ConfirmPopup is hidden on both confirm and
        /// cancel.
        /// </summary>
        private async void OnListenerActionConfirmPopup(bool isConfirm, WorldData worldData)
        {
            if (isConfirm)
            {
                await _screenManager.Hide<MainMenuScreen>();
                // ShowLoadingScreen is async void and is not awaited, so the join request is sent
                // while the loading screen may still be appearing.
                ShowLoadingScreen();
                _joinWorldRequester.SendJoinWorldRequest(worldData);
                // Removes a handler left over from an earlier join before attaching a new one, so
                // only one callback fires per server change.
                if (_serverChangedHandler != null)
                {
                    ClientRunner.OnServerChanged -= _serverChangedHandler;
                }
                _serverChangedHandler = (isChanged) =>
                {
                    OnListenerServerChanged(isChanged, worldData);
                };
                ClientRunner.OnServerChanged += _serverChangedHandler;
            }
            await _popupManager.Hide<ConfirmPopup>();
        }
        
        /// <summary>
        /// One-shot callback. The world is stored as current only when the server actually changed.
        /// The loading screen is hidden either way, and the handler then removes itself and clears
        /// the field.
        /// </summary>
        private async void OnListenerServerChanged(bool isChanged, WorldData worldData)
        {
            if (isChanged)
            {
                _clientDataStorage.SetCurrentWorld(worldData);
            }
            await _screenManager.Hide<LoadingScreen>();
            ClientRunner.OnServerChanged -= _serverChangedHandler;
            _serverChangedHandler = null;
        }
        
        /// <summary>
        /// Async void, so callers cannot wait for the loading screen to finish showing.
        /// </summary>
        private async void ShowLoadingScreen()
        {
            var loadingConfigScreen = new ScreenConfigBuilder()
                .WithData("Welcome to the Loading!")
                .WithScale(new Vector3(0.0008f, 0.0008f, 0.0008f))
                .Build();
            await _screenManager.Show<LoadingScreen>(false, loadingConfigScreen);
        }
        
        /// <summary>
        /// Shared add-friend flow for list items. onCompleted(true) follows a successful response
        /// and onCompleted(false) follows a null or unsuccessful one. A cancel passes no cancel
        /// action, and a thrown exception reaches ShowConfirmPopup's catch, so in both of those
        /// cases onCompleted is never invoked.
        /// </summary>
        private async void SendFriendRequestAsync(string userId, Sprite icon, Action<bool> onCompleted)
        {
            var titleAddFriend = _localizationManager.GetLocalizedText("Sent Request Add Friend");
            var messageAddFriend = _localizationManager.GetLocalizedText("Do you want to add friend!");
            ShowConfirmPopup(titleAddFriend, messageAddFriend, icon, async () =>
            {
                var response = await _friendServiceClient.SendInviteFriendRequest("", userId);
                if (response == null || !response.IsSuccess)
                {
                    ShowAlertError(_localizationManager.GetLocalizedText(FRIEND_REQUEST_FAILED_ERROR_KEY));
                    onCompleted?.Invoke(false);
                }
                else
                {
                    ShowAlertSuccess(_localizationManager.GetLocalizedText(FRIEND_REQUEST_SENT_SUCCESS_KEY));
                    onCompleted?.Invoke(true);
                }
            });
        }

        /// <summary>
        /// Every social action funnels through here. The method awaits the ProfileConfirmPopup
        /// under the center window, then attaches a handler that fires once on confirm or cancel.
        /// The handler detaches itself, hides the popup and clears the shared fields, and only then
        /// runs the matching action. The popup is therefore closed before any network call starts.
        /// Exceptions from either action are logged and reported as the generic FRIEND_ERROR_KEY
        /// alert. The method is async void, so its callers return before the popup is even shown.
        /// </summary>
        private async void ShowConfirmPopup(string title, string message, Sprite icon, Func<Task> onConfirmAction, Func<Task> onCancelAction = null)
        {
            var config = new PopupConfig
            {
                Title = title,
                Message = message,
                Icon = icon
            };
            
            _activeConfirmPopup = await _popupManager.Show<ProfileConfirmPopup>(_windowManager.GetWindow<CenterWindow>().transform, false, config, false);
            // Captures onConfirmAction and onCancelAction, so each popup runs the actions of the
            // call that opened it.
            _currentConfirmHandler = async (isConfirm) =>
            {
                // Detaching first means that a second confirm event from the same popup cannot run
                // the action again.
                if (_activeConfirmPopup != null)
                {
                    _activeConfirmPopup.OnActionConfirm -= _currentConfirmHandler;
                    _activeConfirmPopup = null;
                }
                // Hides by popup type rather than by the stored instance, which has already been
                // cleared above.
                await _popupManager.Hide<ProfileConfirmPopup>();
                _currentConfirmHandler = null;
                
                // When the popup is cancelled and no cancel action was supplied, nothing runs and
                // no alert is shown.
                if (!isConfirm)
                {
                    if (onCancelAction != null)
                    {
                        try
                        {
                            await onCancelAction();
                        }
                        catch (Exception ex)
                        {
                            Debug.LogError($"Error in cancel action: {ex.Message}\nStackTrace: {ex.StackTrace}");
                            // If localization is missing, the error is only logged and no alert
                            // appears.
                            if (_localizationManager != null)
                            {
                                ShowAlertError(_localizationManager.GetLocalizedText(FRIEND_ERROR_KEY));
                            }
                            else
                            {
                                Debug.LogError("LocalizationManager is also null when handling exception");
                            }
                        }
                    }
                    return;
                }
                
                try
                {
                    // Any exception that escapes the confirm action lands in the catch below. The
                    // action's own success or failure alerts are its responsibility.
                    await onConfirmAction();
                }
                catch (Exception ex)
                {
                    Debug.LogError($"Error in confirm action: {ex.Message}\nStackTrace: {ex.StackTrace}");
                    if (_localizationManager != null)
                    {
                        ShowAlertError(_localizationManager.GetLocalizedText(FRIEND_ERROR_KEY));
                    }
                    else
                    {
                        Debug.LogError("LocalizationManager is also null when handling exception");
                    }
                }
            };
            // Attached only after the popup has been awaited and the handler built, so the popup
            // cannot report a choice before a handler exists.
            _activeConfirmPopup.OnActionConfirm += _currentConfirmHandler;
        }

        /// <summary>
        /// Only a null response counts as failure here; IsSuccess is not read, unlike the invite
        /// and cancel paths. On success, the friend service is told that the invitation is finished
        /// before onSuccess updates the view. onComplete runs in the finally block after success, a
        /// null response or an exception, and an exception then continues to ShowConfirmPopup's
        /// catch.
        /// </summary>
        private async void AcceptFriendRequestInternal(string userId, string invitationId, Sprite icon, Action onSuccess, Action onCancel = null, Action onComplete = null)
        {
            ShowConfirmPopup(
                _localizationManager.GetLocalizedText(ACCEPT_FRIEND_REQUEST_TITLE_KEY),
                _localizationManager.GetLocalizedText(ACCEPT_FRIEND_REQUEST_MESSAGE_KEY),
                icon,
                async () =>
                {
                    try
                    {
                        // The first argument is an empty string. The user id and the invitation id
                        // are both sent.
                        var response = await _friendServiceClient.AcceptFriendRequest("", userId, invitationId);
                        if (response == null)
                        {
                            ShowAlertError(_localizationManager.GetLocalizedText(FRIEND_REQUEST_ACCEPT_FAILED_ERROR_KEY));
                            return;
                        }

                        ShowAlertSuccess(_localizationManager.GetLocalizedText(FRIEND_REQUEST_ACCEPTED_SUCCESS_KEY));
                        _friendServiceClient.OnFriendRequestCompleted(invitationId);
                        onSuccess?.Invoke();
                    }
                    finally
                    {
                        onComplete?.Invoke();
                    }
                },
                onCancel != null ? async () =>
                {
                    onCancel();
                } : null
            );
        }

        /// <summary>
        /// Same structure as AcceptFriendRequestInternal, calling RejectFriendRequest. It also
        /// reports the invitation as completed to the friend service before calling onSuccess.
        /// </summary>
        private async void RejectFriendRequestInternal(string userId, string invitationId, Sprite icon, Action onSuccess, Action onCancel = null, Action onComplete = null)
        {
            ShowConfirmPopup(
                _localizationManager.GetLocalizedText(REJECT_FRIEND_REQUEST_TITLE_KEY),
                _localizationManager.GetLocalizedText(REJECT_FRIEND_REQUEST_MESSAGE_KEY),
                icon,
                async () =>
                {
                    try
                    {
                        var response = await _friendServiceClient.RejectFriendRequest("", userId, invitationId);
                        if (response == null)
                        {
                            ShowAlertError(_localizationManager.GetLocalizedText(FRIEND_REQUEST_REJECT_FAILED_ERROR_KEY));
                            return;
                        }

                        ShowAlertSuccess(_localizationManager.GetLocalizedText(FRIEND_REQUEST_REJECTED_SUCCESS_KEY));
                        _friendServiceClient.OnFriendRequestCompleted(invitationId);
                        onSuccess?.Invoke();
                    }
                    finally
                    {
                        onComplete?.Invoke();
                    }
                },
                onCancel != null ? async () =>
                {
                    onCancel();
                } : null
            );
        }

        /// <summary>
        /// List-item block. Any non-null response counts as success and sets FriendType to
        /// "BlockedUser". There is no try block, so exceptions go to ShowConfirmPopup's generic
        /// error alert.
        /// </summary>
        public async void ProcessBlockFriend(FriendItemViewModel viewModel)
        {
            ShowConfirmPopup(
                _localizationManager.GetLocalizedText(BLOCK_USER_TITLE_KEY),
                _localizationManager.GetLocalizedText(BLOCK_USER_MESSAGE_KEY),
                viewModel.SpritePopupBlock,
                async () =>
                {
                    var response = await _friendServiceClient.BlockFriendRequest(viewModel.FriendId.ToString());
                    if (response == null)
                    {
                        ShowAlertError(_localizationManager.GetLocalizedText(BLOCK_USER_FAILED_ERROR_KEY));
                        return;
                    }
                    
                    ShowAlertSuccess(_localizationManager.GetLocalizedText(USER_BLOCKED_SUCCESS_KEY));
                    viewModel.FriendType = UserType.BlockedUser.ToString();
                }
            );
        }

        /// <summary>
        /// List-item unblock. After a non-null response, a second call decides whether the item
        /// becomes "FriendUser" or "StrangerUser".
        /// </summary>
        public async void ProcessUnblockFriend(FriendItemViewModel viewModel)
        {
            ShowConfirmPopup(
                _localizationManager.GetLocalizedText(UNBLOCK_USER_TITLE_KEY),
                _localizationManager.GetLocalizedText(UNBLOCK_USER_MESSAGE_KEY),
                viewModel.SpritePopupBlock,
                async () =>
                {
                    var response = await _friendServiceClient.UnBlockFriendRequest(viewModel.FriendId.ToString());
                    if (response == null)
                    {
                        ShowAlertError(_localizationManager.GetLocalizedText(UNBLOCK_USER_FAILED_ERROR_KEY));
                        return;
                    }

                    // Kiểm tra trạng thái bạn bè sau khi unblock
                    var isFriend = await _profileServiceClient.IsFriendAsync(viewModel.FriendId.ToString());
                    
                    ShowAlertSuccess(_localizationManager.GetLocalizedText(USER_UNBLOCKED_SUCCESS_KEY));
                    viewModel.FriendType = isFriend ? UserType.FriendUser.ToString() : UserType.StrangerUser.ToString();
                }
            );
        }

        /// <summary>
        /// Shared by the header and list unfriend paths. A null response is the only failure case,
        /// and onSuccess runs after the success alert has been requested.
        /// </summary>
        private async void UnfriendUser(string userId, Sprite icon, Action onSuccess)
        {
            ShowConfirmPopup(
                _localizationManager.GetLocalizedText(UNFRIEND_TITLE_KEY),
                _localizationManager.GetLocalizedText(UNFRIEND_MESSAGE_KEY),
                icon,
                async () =>
                {
                    var response = await _friendServiceClient.RemoveFriend(userId);
                    if (response == null)
                    {
                        ShowAlertError(_localizationManager.GetLocalizedText(UNFRIEND_USER_FAILED_ERROR_KEY));
                        return;
                    }

                    ShowAlertSuccess(_localizationManager.GetLocalizedText(USER_UNFRIENDED_SUCCESS_KEY));
                    onSuccess?.Invoke();
                }
            );
        }

        /// <summary>
        /// Checks both for null and for IsSuccess before treating the cancel as done. Both callers
        /// pass an invitation id.
        /// </summary>
        private async void CancelFriendRequestInternal(string invitationId, Sprite icon, Action onSuccess)
        {
            ShowConfirmPopup(
                _localizationManager.GetLocalizedText(CANCEL_FRIEND_REQUEST_TITLE_KEY),
                _localizationManager.GetLocalizedText(CANCEL_FRIEND_REQUEST_MESSAGE_KEY),
                icon,
                async () =>
                {
                    var response = await _friendServiceClient.CancelFriendInvitation(invitationId);
                    if (response == null || !response.IsSuccess)
                    {
                        ShowAlertError(_localizationManager.GetLocalizedText(CANCEL_FRIEND_REQUEST_FAILED_ERROR_KEY));
                        return;
                    }

                    ShowAlertSuccess(_localizationManager.GetLocalizedText(FRIEND_REQUEST_CANCELLED_SUCCESS_KEY));
                    onSuccess?.Invoke();
                }
            );
        }

        /// <summary>
        /// Any non-null follow response counts as success. The only result is an alert and the
        /// OnActionComplete event it raises.
        /// </summary>
        private async void FollowUserRequestInternal(string userId, Sprite icon)
        {
            ShowConfirmPopup(
                _localizationManager.GetLocalizedText(FOLLOW_USER_TITLE_KEY),
                _localizationManager.GetLocalizedText(FOLLOW_USER_MESSAGE_KEY),
                icon,
                async () =>
                {
                    var response = await _interactionServiceClient.FollowAsync(userId);
                    if (response == null)
                    {
                        ShowAlertError(_localizationManager.GetLocalizedText(FOLLOW_USER_FAILED_ERROR_KEY));
                        return;
                    }

                    ShowAlertSuccess(_localizationManager.GetLocalizedText(USER_FOLLOW_SUCCESS_KEY));
                }
            );
        }

        /// <summary>
        /// Failure means a null response or IsSuccess false. The ?? fallbacks supply fixed English
        /// text when the localization manager or its lookup gives null.
        /// </summary>
        private async void UnFollowUserRequestInternal(string userId, Sprite icon)
        {
            ShowConfirmPopup(
                _localizationManager.GetLocalizedText(UNFOLLOW_USER_TITLE_KEY),
                _localizationManager.GetLocalizedText(UNFOLLOW_USER_MESSAGE_KEY),
                icon,
                async () =>
                {
                    var response = await _interactionServiceClient.UnfollowAsync(userId);
                    if (response == null || !response.IsSuccess)
                    {
                        ShowAlertError(_localizationManager?.GetLocalizedText(UNFOLLOW_USER_FAILED_ERROR_KEY) ?? "Unfollow failed");
                        return;
                    }

                    ShowAlertSuccess(_localizationManager?.GetLocalizedText(USER_UNFOLLOW_SUCCESS_KEY) ?? "Unfollowed successfully");
                }
            );
        }

        /// <summary>
        /// Header block. On success, profileData is handed to ShowAlertSuccess so that
        /// OnActionComplete subscribers learn which profile changed. A failed block raises the
        /// event with null profile data.
        /// </summary>
        private async void BlockUserRequestInternal(string userId, Sprite icon,ProfileData profileData)
        {
            ShowConfirmPopup(
                _localizationManager.GetLocalizedText(BLOCK_USER_TITLE_KEY),
                _localizationManager.GetLocalizedText(BLOCK_USER_MESSAGE_KEY),
                icon,
                async () =>
                {
                    var response = await _friendServiceClient.BlockFriendRequest(userId);
                    if (response == null)
                    {
                        ShowAlertError(_localizationManager.GetLocalizedText(BLOCK_USER_FAILED_ERROR_KEY));
                        return;
                    }

                    ShowAlertSuccess(_localizationManager.GetLocalizedText(USER_BLOCKED_SUCCESS_KEY),profileData);
                }
            );
        }
        
        /// <summary>
        /// Header unblock, built the same way as the block: profileData travels only with the
        /// success alert.
        /// </summary>
        private async void UnBlockUserRequestInternal(string userId, Sprite icon,ProfileData profileData)
        {
            ShowConfirmPopup(
                _localizationManager.GetLocalizedText(UNBLOCK_USER_TITLE_KEY),
                _localizationManager.GetLocalizedText(UNBLOCK_USER_MESSAGE_KEY),
                icon,
                async () =>
                {
                    var response = await _friendServiceClient.UnBlockFriendRequest(userId);
                    if (response == null)
                    {
                        ShowAlertError(_localizationManager.GetLocalizedText(UNBLOCK_USER_FAILED_ERROR_KEY));
                        return;
                    }

                    ShowAlertSuccess(_localizationManager.GetLocalizedText(USER_UNBLOCKED_SUCCESS_KEY),profileData);
                }
            );
        }

        /// <summary>
        /// OnActionComplete is raised before the alert is shown, so subscribers are notified even
        /// when showing the alert fails. The alert lasts 5 seconds, and display failures are only
        /// logged as warnings.
        /// </summary>
        public async void ShowAlertSuccess(string message, ProfileData profileData = null)
        {
            OnActionComplete?.Invoke(true,profileData);
            
            try
            {
                await _popupManager.ShowWithDuration<AlertPopup>(
                    _transformAlert,
                    true,
                    new PopupConfig
                    {
                        Message = message,
                        Duration = 5f,
                        Color = new Color32(0, 171, 85, 255), // Success green color
                        Icon = _spriteAlertSuccess
                    },
                    false
                );
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"ShowAlertSuccess failed: {ex.Message}");
            }
        }
        
        /// <summary>
        /// Unlike the success path, OnActionComplete(false) is raised only after the awaited
        /// ShowWithDuration call returns. If that call throws, the warning is logged and
        /// subscribers are not notified.
        /// </summary>
        public async void ShowAlertError(string message, ProfileData profileData = null)
        {
            try
            {
                await _popupManager.ShowWithDuration<AlertPopup>(
                    _transformAlert,
                    true,
                    new PopupConfig
                    {
                        Message = message,
                        Duration = 5f,
                        Color = new Color32(226, 55, 56, 255), // Error red color
                        Icon = _spriteAlertError
                    },
                    false
                );
                OnActionComplete?.Invoke(false, profileData);
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"ShowAlertError failed: {ex.Message}");
            }
        }

        [Serializable]
        private class ApiResponse
        {
            public string status;
            public ApiError error;
        }

        [Serializable]
        private class ApiError
        {
            public string message;
        }
    }
}
