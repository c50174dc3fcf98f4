/*
 * Turns raw socket messages into typed notification events for the client. The first Add overload
 * parses a notification, appends it to the serialized list, raises OnNewNotificationReceived, then
 * dispatches on actionType to the friend, world or avatar events. The two-argument overload
 * dispatches on the socket event name to the matchmaking and auth events. Friend notifications are
 * also kept by invitation id for lookups. Unread counts and category pages are delegated to the
 * NotificationDataManager on the same GameObject, which subscribes to the friend and world events
 * raised here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Elrenex._App.Shared.Datas.Notification;
using Elrenex.Service.Profile;
using Elrenex.Service.Notification;
using Elrenex.Shared.WebSocket.Notifications;
using UnityEngine;
using VContainer;

namespace Elrenex.Features.Client.Notifications
{
    public class NotificationScheduler : MonoBehaviour
    {
	    [SerializeField]
	    private NotificationListData _listNotification = new NotificationListData();
        /// <summary>
        /// Friend notifications by invitation id, latest status first; read by GetInvitationById and
        /// GetPendingInvitationsCount.
        /// </summary>
        private Dictionary<string, FriendInviteInfo> _friendInvitations = new Dictionary<string, FriendInviteInfo>();
	    
        [Inject]
        private FriendServiceClient _friendService;

        public event Action<NotificationData> OnNewNotificationReceived;
        public event Action<NotificationSocketData<AvatarData>> OnNewAvatarNotificationReceived;
        public event Action<WorldInviteData> OnNewWorldSentNotificationReceived;
        public event Action<WorldInviteData> OnNewWorldJoinNotificationReceived;
        public event Action<NotificationSocketData<MatchFoundData>> OnNewMatchMakingNotificationReceived;
        public event Action<NotificationSocketData<AuthData>> OnNewAuthNotificationReceived;
        
        public event Action<FriendInviteInfo> OnFriendInviteReceived;
        public event Action<FriendInviteInfo> OnFriendInviteAccepted;
        public event Action<FriendInviteInfo> OnFriendInviteRejected;
        public event Action<FriendInviteInfo> OnFriendFollowed;

        public event Action<FriendInviteInfo> OnFriendInvitationsUpdated;
        
		private NotificationDataManager _notificationDataManager;

		private void Awake()
		{
			// GetUnreadNotificationCount and LoadNotificationsByCategory depend on this sibling
			// component.
			_notificationDataManager = GetComponent<NotificationDataManager>();
		}

		public void Add(string message)
        {
            // Malformed JSON throws out of Add; only a null result, such as the literal JSON null,
            // is logged and skipped.
            var socketDatas = JsonConvert.DeserializeObject<SocketData<NotificationData>>(message);
            if (socketDatas == null)
            {
                Debug.LogError("[NotificationScheduler] Notification socket data is null !!");
                return;
            }

            // Appended and announced before dispatch, so action types matching no case still reach
            // the list and OnNewNotificationReceived.
            _listNotification.Items.Add(socketDatas.data);
            OnNewNotificationReceived?.Invoke(socketDatas.data);

            var actionType = socketDatas.data.actionType;
            switch (actionType)
            {
	            case "friend.requested":
	            case "friend.accepted":
	            case "friend.rejected":
	            case "friend.followed":
		            HandleFriendNotification(socketDatas.data);
		            break; 
	            case "world.invite.join":
	            case "world.invite.sent":
		            HandleWorldSocketNotification(socketDatas.data);
		            break;
	            case "avatar.shared":
	            case "avatar.favorites":
		            // The notification's metadata is parsed into the avatar-specific shape, since
		            // NotificationData holds the avatar payload only as that JSON string.
		            OnNewAvatarNotificationReceived?.Invoke(JsonConvert.DeserializeObject<NotificationSocketData<AvatarData>>(socketDatas.data.metadata));
		            break;
            }
		}
		
        /// <summary>
        /// isSpecialSocket only selects this overload; its value is not read.
        /// </summary>
        public void Add(string message, bool isSpecialSocket)
        {
	        // The message is parsed twice: first into the base shape to read the event name, then
	        // into the typed payload for that event. Unknown event names raise nothing.
	        var socketDatas = JsonConvert.DeserializeObject<SocketData<BaseNotificationData>>(message);
	        if (socketDatas == null)
	        {
		        Debug.LogError("[NotificationScheduler] Notification socket data is null !!");
		        return;
	        }

	        switch (socketDatas.@event)
	        {
		        case "match_found":
		        {
			        var socketMatchDatas = JsonConvert.DeserializeObject<SocketData<NotificationSocketData<MatchFoundData>>>(message);
			        OnNewMatchMakingNotificationReceived?.Invoke(socketMatchDatas.data);
			        break;
		        }
		        case "auth_timeout":
		        case "auth_error":
		        case "auth_success":
		        {
			        var socketAuthDatas = JsonConvert.DeserializeObject<SocketData<NotificationSocketData<AuthData>>>(message);
			        OnNewAuthNotificationReceived?.Invoke(socketAuthDatas.data);
			        break;
		        }
	        }
        }
        
        private void HandleWorldSocketNotification(NotificationData notificationData)
		{
			try
			{
				// The try also wraps the event invoke, so exceptions thrown by subscribers, such
				// as NotificationDataManager.UpdateNotifications, are logged here instead of
				// leaving Add.
				var worldInviteInfo = new WorldInviteData(notificationData);
				switch (notificationData.actionType)
				{
					case "world.invite.join":
						OnNewWorldJoinNotificationReceived?.Invoke(worldInviteInfo);
						break;
					case "world.invite.sent":
						OnNewWorldSentNotificationReceived?.Invoke(worldInviteInfo);
						break;
				}
			}
			catch (Exception e)
			{
				if (e.Message != null) Debug.LogError($"[NotificationScheduler] Error handling world notification: {e.Message}");
			}
		}

		private void HandleFriendNotification(NotificationData friendData)
		{
			try
			{
				var friendInviteInfo = new FriendInviteInfo(friendData);
				// A notification without an invitation id is not stored but still raises
				// OnFriendInvitationsUpdated; a later notification with the same id replaces the
				// earlier entry.
				if (!string.IsNullOrEmpty(friendInviteInfo.invitationId))
					_friendInvitations[friendInviteInfo.invitationId] = friendInviteInfo;
				OnFriendInvitationsUpdated?.Invoke(friendInviteInfo);
			}
			catch (Exception e)
			{
				if (e.Message != null) Debug.LogError($"[NotificationScheduler] Error handling friend notification: {e.Message}");
			}
		}
		
        public FriendInviteInfo GetInvitationById(string invitationId)
        {
	        // Returns null for an unknown id.
	        return _friendInvitations.TryGetValue(invitationId, out var invitation) ? invitation : null;
        }
        
        // Get count of pending friend invitations
        public int GetPendingInvitationsCount()
        {
	        // Since each id keeps only its latest notification, only that notification's status is
	        // counted.
	        return _friendInvitations.Values.Count(invite => 
		        invite.actionStatus == EventInfo.NOTIFICATION_ACTION_PENDING);
        }
        
        public async Task<int> GetUnreadNotificationCount()
        {
	        // Refreshes from the server before reading; if that fails the error is logged and the
	        // previous count is returned.
	        await _notificationDataManager.LoadUnreadNotificationsAsyncCount();
            return _notificationDataManager.UnreadNotificationCount;
        }
        
        public NotificationListData GetList()
        {
	        return _listNotification;
        }
        
        public void ClearList()
        {
	        // Clears only the items; GetList keeps returning the same list instance.
	        _listNotification.Items.Clear();
        }
        
        public async Task<bool> LoadNotificationsByCategory(int limit, string category)
        {
            // True only when the loaded page has at least one item; false covers no more pages, a
            // null server result and swallowed errors alike.
            var loadedNotification = await _notificationDataManager.LoadNewNotifications(limit, category);
            
            if (loadedNotification.Count <= 0)
            {
                return false;
            }

            return true;
        }
    }
}
