/*
 * Caches notification pages per service key on the client and keeps them in step with the server
 * and with live socket pushes. Pages come from the notification service client through
 * LoadNewNotifications. Friend and world events from the sibling NotificationScheduler feed
 * UpdateNotifications under "social" and "world", and each push is mirrored into the "" list. Read
 * and delete requests go to the server first and are applied locally only on success. A map from
 * notification id to service keys lets a read mark one notification in every list that holds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elrenex._App.Shared.Datas.Notification;
using Elrenex.Service.Notification;
using Elrenex.Shared.WebSocket.Notifications;
using UnityEngine;
using VContainer;

namespace Elrenex.Features.Client.Notifications
{
    public class NotificationDataManager : MonoBehaviour
    {
        /// <summary>
        /// Cached page data per service key; each entry keeps the cursor and HasMore flag used for
        /// the next page.
        /// </summary>
        private Dictionary<string, NotificationListData> _dicNotificationsListByService = new Dictionary<string, NotificationListData>();

        /// <summary>
        /// ReadNotifications walks only the keys recorded here, so an id missing from this map is
        /// not marked read locally even if some list holds it.
        /// </summary>
        private Dictionary<string, HashSet<string>> _notificationIdToServiceMap = new Dictionary<string, HashSet<string>>();

        [SerializeField]
        private int _unreadNotificationCount = 0;

        [Inject]
        private NotificationServiceClient _notificationServiceClient;

        private NotificationScheduler _notificationScheduler;
        public event Action OnNotificationDataChanged;
		public int UnreadNotificationCount => _unreadNotificationCount;

		private void Awake()
        {
            // Requires a NotificationScheduler on the same GameObject; both world invite events
            // route into "world".
            _notificationScheduler = GetComponent<NotificationScheduler>();
            _notificationScheduler.OnFriendInvitationsUpdated += UpdateFriendNotifications;
            _notificationScheduler.OnNewWorldSentNotificationReceived += UpdateWorldNotifications;
            _notificationScheduler.OnNewWorldJoinNotificationReceived += UpdateWorldNotifications;
            _notificationScheduler.OnNewMatchMakingNotificationReceived += UpdateMatchNotifications;
        }

        private void OnDestroy()
        {
            if (_notificationScheduler != null)
            {
                _notificationScheduler.OnFriendInvitationsUpdated -= UpdateFriendNotifications;
                _notificationScheduler.OnNewWorldSentNotificationReceived -= UpdateWorldNotifications;
                _notificationScheduler.OnNewWorldJoinNotificationReceived -= UpdateWorldNotifications;
                _notificationScheduler.OnNewMatchMakingNotificationReceived -= UpdateMatchNotifications;
            }
        }

		[ContextMenu("LoadUnreadNotificationsCount")]
		public async Task LoadUnreadNotificationsAsyncCount()
		{
			try
			{
				// On failure the error is logged and the previous count stays.
				_unreadNotificationCount = await _notificationServiceClient.GetNotificationUnReadCountAsync(" ");
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}
		}

		/// <summary>
		/// Returns only the items of the newly fetched page; repeat calls walk the server cursor.
		/// An empty list comes back when the cached entry says HasMore is false (no server call),
		/// when the server returns null, or when anything throws.
		/// </summary>
		public async Task<List<NotificationData>> LoadNewNotifications(int limit = 20, string service = "")
        {
	        try
	        {
		        NotificationListData result;
		        // An empty cursor asks for the first page, used when the service has no cached
		        // page yet; that page replaces what pushes put in the list (the server holds those too).
		        var cursor = string.Empty;
		        var hasMore = true;
		        var serviceAlreadyExists = false;
		        // With no cached entry, hasMore stays true so the first page is always requested.
		        if (_dicNotificationsListByService.TryGetValue(service, out var tempNotificationData))
		        {
			        hasMore = tempNotificationData.HasMore;
			        serviceAlreadyExists = true;
			        cursor = tempNotificationData.NextCursor;
		        }

		        if (hasMore)
		        {
			        result = await _notificationServiceClient.GetAllNotificationsAsync(limit, service, cursor);
					if (result != null)
					{
						// store Notification Id by Service
						foreach (var notificationData in result.Items)
						{
							if (!_notificationIdToServiceMap.ContainsKey(notificationData.notificationId))
							{
								_notificationIdToServiceMap[notificationData.notificationId] = new HashSet<string>();
							}
							_notificationIdToServiceMap[notificationData.notificationId].Add(service);
						}
						
						if (string.IsNullOrEmpty(service))
						{
							service = "";
						}
						// Appends only when continuing from a stored non-empty cursor; otherwise
						// the page replaces the entry. Example: a second "world" call with 20
						// cached items and a stored cursor adds 20 more, giving 40.
						if (serviceAlreadyExists && !string.IsNullOrEmpty(cursor))
						{
							_dicNotificationsListByService[service].Items.AddRange(result.Items);
							_dicNotificationsListByService[service].HasMore = result.HasMore;
							_dicNotificationsListByService[service].NextCursor = result.NextCursor;
						}
						else
						{
							_dicNotificationsListByService[service] = result;
						}

						return result.Items;
					}
		        }
	        }
	        catch (Exception)
	        {
		        // ignored
		        return new List<NotificationData>();
	        }
	        return new List<NotificationData>();
        }

        public List<NotificationData> GetUnreadNotifications(string service = "")
        {
	        if (_dicNotificationsListByService.TryGetValue(service, out var result))
	        {
		        return result.GetUnReadNotifications();
	        }
	        else
	        {
		        return new List<NotificationData>();
	        }
        }

        public List<NotificationData> GetNotificationsByService(string service = "")
        {
	        if (_dicNotificationsListByService.TryGetValue(service, out var result))
	        {
		        return result.Items;
	        }
	        else
	        {
		        return new List<NotificationData>();
	        }
        }

        public bool GetHasMoreNotificationsByService(string service = "")
        {
	        return _dicNotificationsListByService.TryGetValue(service, out var hasMore) && hasMore.HasMore;
        }

		/// <summary>
		/// Removes the id from every cached list, not only from the keys recorded in the id map.
		/// </summary>
		public void RemoveNotificationById(string notificationId)
		{
			if (string.IsNullOrEmpty(notificationId)) return;

			foreach (var notificationList in _dicNotificationsListByService.Values)
			{
				notificationList.RemoveNotificationData(notificationId);
			}
			_notificationIdToServiceMap.Remove(notificationId);
			OnNotificationDataChanged?.Invoke();
		}

		/// <summary>
		/// A missing list is created with HasMore set, so a later LoadNewNotifications still
		/// fetches from the server. Notifications with an empty id are dropped without raising the
		/// event.
		/// </summary>
		public void UpdateNotifications(NotificationData notificationData, string notificationService)
		{
			if (string.IsNullOrEmpty(notificationData.notificationId)) return;
			if (!_dicNotificationsListByService.TryGetValue(notificationService, out var notificationList))
			{
				notificationList = new NotificationListData { HasMore = true };
				_dicNotificationsListByService[notificationService] = notificationList;
			}
			notificationList.UpdateNotificationData(notificationData);
			
			// The "" list is created even when notificationService is "", but only updated for
			// other keys, since for "" the update above already touched it.
			if (!_dicNotificationsListByService.TryGetValue("", out var notificationList2))
			{
				notificationList2 = new NotificationListData { HasMore = true };
				_dicNotificationsListByService[""] = notificationList2;
			}
			if (notificationService != "")
			{
				notificationList2.UpdateNotificationData(notificationData);
			}
				
			if (!_notificationIdToServiceMap.ContainsKey(notificationData.notificationId))
			{
				_notificationIdToServiceMap[notificationData.notificationId] = new HashSet<string>();
			}
			// Both keys are recorded so a later read marks the notification in the service list
			// and in "".
			_notificationIdToServiceMap[notificationData.notificationId].Add(notificationService);
			_notificationIdToServiceMap[notificationData.notificationId].Add("");
			
			OnNotificationDataChanged?.Invoke();
		}

		private void ReadNotifications(string notificationId, bool isRead = true)
		{
			if (string.IsNullOrEmpty(notificationId)) return;
			if (_notificationIdToServiceMap.TryGetValue(notificationId, out var serviceList))
			{
				foreach (var service in serviceList)
				{
					if (_dicNotificationsListByService.TryGetValue(service, out var notificationListData))
					{
						notificationListData.ReadNotification(notificationId, isRead);
					}
				}
			}
			// Raised even when the id is unknown and nothing changed.
			OnNotificationDataChanged?.Invoke();
		}

		/// <summary>
		/// Marks only the list under service and raises no event itself.
		/// </summary>
		public void ReadAllNotifications(string service)
		{
			if (!_dicNotificationsListByService.ContainsKey(service))
			{
				return;
			}
			
			_dicNotificationsListByService[service].ReadAllNotifications();
		}

		/// <summary>
		/// Drops all pages and cursors, so the next LoadNewNotifications for any key starts from
		/// the first page; no change event is raised.
		/// </summary>
		public void ClearAllNotifications()
		{
			_dicNotificationsListByService.Clear();
			_notificationIdToServiceMap.Clear();
		}

		[ContextMenu("Debug ReadFirstNotifications")]
		private async void ReadFirstNotifications()
		{
			string notificationId = _dicNotificationsListByService[""].Items.First().notificationId;
			await UpdateReadNotificationsAsync(notificationId);
		}

		[ContextMenu("Debug ReadAllNotifications")]
		private async void ReadAllNotifications()
		{
			await UpdateAllReadNotificationsAsync("");
		}

		/// <summary>
		/// The local read and change event follow only when the server returns true; exceptions
		/// from the client are not caught here.
		/// </summary>
		public async Task<bool> UpdateReadNotificationsAsync(string notificationId)
		{
			var result = await _notificationServiceClient.UpdateReadStatusForNotificationAsync(notificationId);
			
			if (result)
			{
				ReadNotifications(notificationId);
			}
			else
			{
				Debug.LogError("[NotificationDataManager] Error updating read status for notification with ID: " + notificationId);
			}

			return result;
		}

		private async Task<bool> UpdateAllReadNotificationsAsync( string  service = "")
		{
			// The server request covers all unread notifications, while locally only the list
			// under service is marked read.
			var result = await _notificationServiceClient.UpdateReadStatusForAllNotificationUnreadAsync();

			if (result)
			{
				ReadAllNotifications(service);
				OnNotificationDataChanged?.Invoke();
			}
			else
			{
				Debug.LogError("[NotificationDataManager] Error updating read status for All Notification ");
			}
				
			return result;
		}

		public async Task<bool> UpdateReadBulkNotificationsAsync(List<string> notificationIds, string service = "")
		{
			var result = await _notificationServiceClient.UpdateReadStatusForListNotificationAsync(notificationIds);

			if (result)
			{
				// Locally marks only notificationIds read, in every list that holds them.
				foreach (var notificationId in notificationIds)
				{
					// Each ReadNotifications call already raises OnNotificationDataChanged, so
					// listeners hear it once per id and then once more below.
					ReadNotifications(notificationId);
				}
				OnNotificationDataChanged?.Invoke();
			}
			else
			{
				Debug.LogError("[NotificationDataManager] Error updating read status for All Notification ");
			}
				
			return result;
		}

		public async Task<bool> RemoveNotificationsAsync(string notificationId)
		{
			var result = await _notificationServiceClient.DeleteNotificationByIdAsync(notificationId);

			if (result)
			{
				RemoveNotificationById(notificationId);
			}
			else
			{
				Debug.LogError("[NotificationDataManager] Error RemoveNotificationsAsync with ID: " + notificationId);
			}
				
			return result;
		}

		public async Task<bool> RemoveAllNotificationsAsync()
		{
			var result = await _notificationServiceClient.DeleteAllNotificationAsync();

			if (result)
			{
				ClearAllNotifications();
			}
			else
			{
				Debug.LogError("[NotificationDataManager] False to RemoveAllNotificationsAsync ");
			}
				
			return result;
		}

		private void UpdateWorldNotifications(WorldInviteData worldInviteInfo)
        {
            UpdateNotifications(worldInviteInfo, "world");
        }

        private void UpdateFriendNotifications(FriendInviteInfo friendInviteInfo)
		{
			UpdateNotifications(friendInviteInfo, "social");
		}
		
		private void UpdateMatchNotifications(NotificationSocketData<MatchFoundData> notificationSocketData)
		{
		}
		
		/// <summary>
		/// Matches on invitationId, not notificationId. "" is searched only when "social" is empty
		/// or missing: if "social" holds 3 items with no match, null comes back even when "" has
		/// one.
		/// </summary>
		public NotificationData GetNotificationByID(string inviteId)
		{
			var result = GetNotificationsByService("social");
			if (result.Count == 0)
				result = GetNotificationsByService("");
			return result.FirstOrDefault(n => n.invitationId == inviteId);
		}
    }
    
}
