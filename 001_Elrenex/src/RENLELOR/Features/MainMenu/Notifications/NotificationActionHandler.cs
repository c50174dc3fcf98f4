/*
 * Carries out what the user does to a notification: joining or declining a world invite, accepting
 * or rejecting a friend request, selecting a shared avatar, deleting a notification, and marking
 * notifications read one at a time or in bulk. Most actions first mark the notification read
 * through NotificationDataManager, then call the matching service, then refresh the
 * NotificationListManager on the same GameObject, and report failures through PopupHelper. Joining
 * takes several steps: HandleJoinWorldAsync resolves the world and asks for confirmation.
 * PopupHelper then runs HandleJoinWorldConfirmedAsync, which accepts the invite, joins, and waits
 * for one ClientRunner.OnServerChanged event to store the world and hide the loading screen.
 * Friend-service completions and data-manager changes also refresh the list.
 */
using System;
using System.Threading.Tasks;
using TORREBEX.UI.Management;
using Elrenex._App.Shared.Datas.Notification;
using Elrenex.Core.Ioc;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Features.Client.Notifications;
using Elrenex.Features.Client.Runner;
using Elrenex.Service.Profile;
using Elrenex.Service.Worlds;
using Elrenex.Shared.DataStorage;
using Elrenex.Shared.Datas;
using Elrenex.Shared.WebSocket.Notifications;
using WorldData = Elrenex.Shared.Datas.WorldData;
using RENLELOR.Features.Loading;
using RENLELOR.Features.MainMenu.Notification;
using UnityEngine;
using RENLELOR.Features.MainMenu;
using VContainer;

namespace RENLELOR.Features.MainMenu.Notifications
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class NotificationActionHandler : MonoBehaviour
    {
        [Inject] private FriendServiceClient _friendServiceClient;
        [Inject] private ProfileServiceClient _profileServiceClient;
        [Inject] private WorldServiceClient _worldServiceClient;
        [Inject] private NotificationDataManager _notificationDataManager;
        [Inject] private JoinWorldRequester _joinWorldRequester;
        [Inject] private ElrenexApi _elrenexApi;
        [Inject] private ClientDataStorage _clientDataStorage;
        [Inject] private ScreenManager _screenManager;

        /// <summary>
        /// Both are fetched from this GameObject in Awake, so they are null if those components are
        /// absent or if Awake returned early.
        /// </summary>
        private NotificationListManager _listManager;
        private PopupHelper _popupHelper;
        /// <summary>
        /// The single pending ClientRunner.OnServerChanged subscription. It is kept so the same
        /// delegate instance can be removed later.
        /// </summary>
        private Action<bool> _serverChangedHandler;

        // Constants for friend request errors messages 
        private const string FRIENDS_REJECTED_MESSAGE_ERR =
            "Unable to reject the friend request. The request may have expired, or a system error occurred.";

        private const string FRIENDS_REJECTED_TITLE_ERR = "Failed to reject friend request";

        private const string FRIENDS_ACCEPTED_MESSAGE_ERR =
            "Unable to accept the friend request. The request may have expired, or a system error occurred.";

        private const string FRIENDS_ACCEPTED_TITLE_ERR = "Failed to accept friend request";

        // Constants for join world errors messages 
        private const string WORLD_JOIN_MESSAGE_ERR =
            "Unable to join the world. The invitation may have expired, or a system error occurred.";

        private const string WORLD_JOIN_TITLE_ERR = "Failed to join world";

        // Constants for share avatar errors messages
        private const string AVATAR_SHARE_MESSAGE_ERR =
            "Unable to delete the avatar invite. The request may have expired, or a system error occurred.";

        private const string AVATAR_SHARE_TITLE_ERR = "Failed to delete avatar invite";

        private void Awake()
        {
            // When injection failed, Awake returns before fetching components or subscribing, so
            // the Awake subscriptions are never made.
            if (_friendServiceClient == null)
            {
                Debug.LogError("FriendServiceClient is not injected properly.");
                return;
            }
            
            _listManager = GetComponent<NotificationListManager>();
            _popupHelper = GetComponent<PopupHelper>();
            // These two subscriptions are removed in Cleanup, which runs from OnDestroy.
            _friendServiceClient.OnFriendRequestActionCompleted += OnFriendRequestCompleted;
            _notificationDataManager.OnNotificationDataChanged += OnNotificationDataChanged;
        }


        private void OnDestroy()
        {
            Cleanup();
        }

        private void Cleanup()
        {
            _friendServiceClient.OnFriendRequestActionCompleted -= OnFriendRequestCompleted;
            if (_friendServiceClient != null)
            {
                _friendServiceClient.OnFriendRequestActionCompleted -=
                    OnFriendRequestCompleted;
            }

            _notificationDataManager.OnNotificationDataChanged -= OnNotificationDataChanged;
        }

        private void OnNotificationDataChanged()
        {
            // Reloads with a page size of 20, the same as the default pageCount, each time the
            // data manager reports a change.
            _listManager.LoadData(20, false);
        }

        

        
        public async Task HandleJoinWorldAsync(WorldInviteData worldInviteData)
        {
            try
            {
                // A null invite or a missing invitationId returns silently, before anything is
                // marked read.
                if (worldInviteData?.invitationId == null)
                {
                    return;
                }
                
                // Mask the notification as read
                await ReadNotificationAsync(worldInviteData);

                WorldData _worldData = null;
                // actionType decides how the world is found. "world.invite.sent" uses entityId as
                // the world id. "world.invite.join" treats entityId as a session, extracts the
                // world id from it, and stores the session on the invite so the confirmed step
                // joins through it. Any other type leaves _worldData null, and the method returns
                // without showing anything.
                switch (worldInviteData.actionType)
                {
                    case "world.invite.sent":
                        _worldData = await _worldServiceClient.GetWorldByID(worldInviteData.entityId);
                        break;
                    case "world.invite.join":
                        string _worldId =
                            WorldInviteData.ExtractWorldIDFromSession(worldInviteData.entityId);
                        _worldData =
                            await _worldServiceClient.GetWorldByID(_worldId);
                        worldInviteData.session = worldInviteData.entityId;
                        break;
                }

                if(_worldData == null)
                    return;
                
                string _message = $"Do you want to join {_worldData.Metadata.Name}?";
                // PopupHelper keeps this callback and runs it only when the user confirms, then
                // swaps the main menu for the loading screen. The callback calls an async void
                // method, so it is not awaited, and that method handles its own errors.
                await _popupHelper.ShowConfirmAsync(_message,
                    () => HandleJoinWorldConfirmedAsync(_worldData, worldInviteData));
            }
            catch (Exception ex)
            {
                // An exception from marking read, the world lookup or the popup ends here with the
                // join error popup.
                await _popupHelper.ShowErrorAsync(WORLD_JOIN_TITLE_ERR, WORLD_JOIN_MESSAGE_ERR);
            }
        }

        /// <summary>
        /// Accepts the invitation before joining. Without a session it sends a direct join request
        /// and returns, with no server-change listener. With a session, a failed join returns to
        /// the main menu.
        /// </summary>
        private async void HandleJoinWorldConfirmedAsync(WorldData worldData, WorldInviteData inviteData)
        {
            try
            {
                // Respond to invitation
                await _profileServiceClient.AcceptInvitationWorldAsync(inviteData.invitationId);
                
                if (string.IsNullOrEmpty(inviteData.session))
                {
                    _joinWorldRequester.SendJoinWorldRequest(worldData);
                    return;
                }
                
                bool _sendJoinSession = await _joinWorldRequester.SendJoinWorldViaSession(inviteData.session);

                if (!_sendJoinSession)
                {
                    _popupHelper.ShowMainMenu();
                    return;
                }
                
                // Mark the invitation as accepted and remove its notification
                inviteData.actionStatus = "accepted";
                // The notification is removed from the manager only when it has an id.
                if (!string.IsNullOrEmpty(inviteData.notificationId))
                {
                    _notificationDataManager.RemoveNotificationById(inviteData.notificationId);
                }
                
                // Listener server changed
                if (_serverChangedHandler != null)
                    ClientRunner.OnServerChanged -= _serverChangedHandler;
                _serverChangedHandler = (isChanged) => OnListenerServerChanged(isChanged, worldData);
                ClientRunner.OnServerChanged += _serverChangedHandler;
            }
            catch (Exception ex)
            {
                // As on a failed session join, the main menu comes back in place of the loading
                // screen, and the error is shown.
                _popupHelper.ShowMainMenu();
                await _popupHelper.ShowErrorAsync(WORLD_JOIN_TITLE_ERR, WORLD_JOIN_MESSAGE_ERR);
            }
        }

        private async void OnListenerServerChanged(bool isChanged, WorldData worldData)
        {
            try
            {
                // The world is stored only when the server actually changed. The loading screen is
                // hidden either way, and then the handler unsubscribes so it reacts to one event
                // only.
                if(isChanged)
                    _clientDataStorage.SetCurrentWorld(worldData);
                await _screenManager.Hide<LoadingScreen>();
                ClientRunner.OnServerChanged -= _serverChangedHandler;
                _serverChangedHandler = null;
            }
            catch (Exception ex)
            {
                
            }
        }
        

        /**
         * Invitation handling decline world
         */
        public async Task HandleDeclineWorldAsync(WorldInviteData worldInviteData)
        {
            try
            {
                if (worldInviteData?.invitationId == null)
                {
                    return;
                }
                
                // Mask the notification as read
                await ReadNotificationAsync(worldInviteData);

                // A null or empty result counts as not rejected, and the notification stays.
                // Otherwise DeleteNotificationAsync, which is async void and not awaited, removes
                // it and reloads the list.
                var _resultRejected =
                    await _profileServiceClient.RejectInvitationWorldAsync(worldInviteData.invitationId);
                if (string.IsNullOrEmpty(_resultRejected))
                {
                    return;
                }
                DeleteNotificationAsync(worldInviteData);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Raised by the friend service with a notification id. It marks that notification read and
        /// stores it again with its status unchanged, because no action is passed. The cast gives
        /// null for a notification that is not a FriendInviteInfo, and UpdateFriendRequestData then
        /// skips it.
        /// </summary>
        private async void OnFriendRequestCompleted(string id)
        {
            try
            {
                var _notificationData = _notificationDataManager.GetNotificationByID(id);
                if (_notificationData != null)
                {
                    #region Mask the notification as read

                    await ReadNotificationAsync(_notificationData);

                    #endregion

                    UpdateFriendRequestData(_notificationData as FriendInviteInfo);
                }
            }
            catch (Exception ex)
            {
                await _popupHelper.ShowErrorAsync(FRIENDS_ACCEPTED_TITLE_ERR, FRIENDS_ACCEPTED_MESSAGE_ERR);
            }
        }

        /**
         * Invitation handling friend request accept
         */
        public async Task HandleFriendAcceptAsync(FriendInviteInfo friend)
        {
            try
            {
                if (friend == null)
                {
                    return;
                }

                // Mask the notification as read
                await ReadNotificationAsync(friend);

                var _result =
                    await _friendServiceClient.AcceptFriendRequest(friend.receiverId, friend.senderId,
                        friend.invitationId);
                // "success" is a fresh accept and "accepted" one already made. The status is set to
                // accepted even after the error popup, because this call is not inside an else.
                if (_result != "success" && _result != "accepted")
                {
                    await _popupHelper.ShowErrorAsync(FRIENDS_ACCEPTED_TITLE_ERR, FRIENDS_ACCEPTED_MESSAGE_ERR);
                }

                UpdateFriendRequestData(friend, "accepted");
            }
            catch (Exception ex)
            {
                await _popupHelper.ShowErrorAsync(FRIENDS_ACCEPTED_TITLE_ERR, FRIENDS_ACCEPTED_MESSAGE_ERR);
            }
        }

        /**
         * Invitation handling friend request decline
         */
        public async Task HandleFriendRejectAsync(FriendInviteInfo friend)
        {
            try
            {
                if (friend == null)
                {
                    return;
                }

                // Mask the notification as read
                await ReadNotificationAsync(friend);

                var _result =
                    await _friendServiceClient.RejectFriendRequest(friend.receiverId, friend.senderId,
                        friend.invitationId);
                // A fresh ("success") or earlier ("rejected") rejection changes the stored status.
                if (_result != "success" && _result != "rejected")
                {
                    await _popupHelper.ShowErrorAsync(FRIENDS_REJECTED_TITLE_ERR, FRIENDS_REJECTED_MESSAGE_ERR);
                }
                else
                {
                    UpdateFriendRequestData(friend, "rejected");
                }
            }
            catch (Exception ex)
            {
                // After the error popup, a second attempt is made to mark the notification read.
                await _popupHelper.ShowErrorAsync(FRIENDS_REJECTED_TITLE_ERR, FRIENDS_REJECTED_MESSAGE_ERR);
                await ReadNotificationAsync(friend);
            }
        }

        /// <summary>
        /// Update status FriendInviteInfo 
        /// </summary>
        /// <param name="friendInviteInfo"></param>
        /// <param name="action"></param>
        private void UpdateFriendRequestData(FriendInviteInfo friendInviteInfo, string action = "")
        {
            // Updates nothing when the info is null.
            if (friendInviteInfo == null)
            {
                return;
            }

            // An empty action keeps the existing actionStatus. The data is still pushed to the
            // manager under "social", the same string GetTypeString gives for SOCIAL.
            if (!string.IsNullOrEmpty(action))
            {
                friendInviteInfo.actionStatus = action;
            }

            _notificationDataManager.UpdateNotifications(friendInviteInfo, "social");
        }

        /**
         * Invitation handling share with me (Avatar) 
         */
        public async Task HandleAvatarAsync(AvatarInviteData avatarInviteData)
        {
            try
            {
                // This handler does not mark the notification read. A null avatarInviteData throws
                // here and ends in the error popup.
                if (avatarInviteData.invitationId == null)
                {
                    return;
                }

                // Select avatar
                var _switchResult =
                    await _elrenexApi.AvatarServiceClient.SelectAvatarByIDAsync(avatarInviteData.entityId);
                // The list is reloaded only when the avatar switch reports success. A false result
                // does nothing.
                if (_switchResult)
                {
                    _listManager.LoadData(20, false);
                }
            }
            catch (Exception ex)
            {
                await _popupHelper.ShowErrorAsync(AVATAR_SHARE_TITLE_ERR, AVATAR_SHARE_MESSAGE_ERR);
            }
        }

        /// <summary>
        /// Update notification item removed
        /// </summary>
        /// <param name="notification"></param>
        public async void DeleteNotificationAsync(NotificationData notification)
        {
            try
            {
                if (notification == null)
                {
                    return;
                }

                // The list is reloaded only when the manager reports the removal succeeded.
                // Because the method is async void, callers cannot await it.
                var _result = await _notificationDataManager.RemoveNotificationsAsync(notification.notificationId);
                if (!_result)
                {
                    return;
                }

                _listManager.LoadData(20, false);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public async Task ReadNotificationAsync(NotificationData notificationData)
        {
            try
            {
                // The local isRead flag is set, and the active scroller reloaded, only after the
                // manager confirms the update. Exceptions, including a null notificationData, are
                // logged and not rethrown, so callers go on with their action even if marking read
                // failed.
                if (await _notificationDataManager.UpdateReadNotificationsAsync(notificationData.notificationId))
                {
                    notificationData.isRead = true;
                    _listManager.ReloadActiveScroller();
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public async Task MaskAllAsReadBulkAsync()
        {
            try
            {
                // Get list id in active scroller
                var _ids = _listManager.GetListIDUnreadActive();
                if(_ids.Count == 0)
                    return;
                
                // Unlike ReadNotificationAsync, this does not set isRead on the items itself. It
                // only reloads the active scroller when the manager reports success.
                var _result = await _notificationDataManager.UpdateReadBulkNotificationsAsync(_ids);
                if (_result)
                {
                    // Reload active scroller
                    _listManager.ReloadActiveScroller();
                }
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown, so the panel's button awaiting this
                // call is re-enabled on its normal path.
                Debug.Log("Exception in MarkAllAsReadBulkAsync: " + e.Message);
            }
        }
    }
}
