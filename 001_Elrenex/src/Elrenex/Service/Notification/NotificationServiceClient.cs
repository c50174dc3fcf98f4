/*
 * Wraps the profile API's notification endpoints. Each request method builds a path under the
 * notifications route, sends it through the injected API object's profile request helper, and
 * parses the JSON reply with Newtonsoft. The list calls convert or pass through the items and then
 * reorder them newest first with the shared static sort. Most write calls reduce the reply to a
 * success flag and treat a null reply as failure. The only state is the injected API reference,
 * which VContainer must fill before any request method runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Elrenex._App.Shared.Datas.Notification;
using Elrenex.Features.Client.Notifications;
using Elrenex.Shared.Datas;
using Elrenex.Shared.WebSocket.Notifications;
using VContainer;
using Debug = UnityEngine.Debug;

namespace Elrenex.Service.Notification
{
    public class NotificationServiceClient
    {
        /// <summary>
        /// Filled by VContainer injection; every request method dereferences it, so calls made
        /// before injection fail.
        /// </summary>
        [Inject] private Core.ElrenexApiSdk.ElrenexApi _elrenexApi;
        
        private const string NOTIFICATION_API = "/notifications";

        /// <summary>
        /// The defaults go into the query string as they are, so a default call sends limit=0, a
        /// single-space service and an empty cursor.
        /// </summary>
        public async Task<NotificationListData> GetAllNotificationsAsync(int limit = 0, string service = " ", string cursor = "")
        {
            ApiResponse<NotificationListData> response = JsonConvert.DeserializeObject<ApiResponse<NotificationListData>>(await _elrenexApi.ApiProfileRequest.GetAsync($"{NOTIFICATION_API}?limit={limit}&service={service}&cursor={cursor}")); 
            if (response?.Data != null)
            {
                NotificationListData notificationInfos = new NotificationListData()
                {
                    HasMore = response.Data.HasMore,
                    NextCursor = response.Data.NextCursor,
                    Total = response.Data.Total,
                    Items = new List<NotificationData>()
                };
                
                // An empty page gives null rather than an empty list, so null from this method
                // means either a failed request or no items.
                if (response.Data.Items.Count == 0)
                {
                    return null;
                }

                foreach (var item in response.Data.Items)
                {
                    // The checks run in order, so an item matching the social test is never tested
                    // against the world test. Avatar items and unmatched items are dropped. Items
                    // can then be shorter than the server page, while Total and NextCursor still
                    // carry the server's values.
                    if (EventInfo.IsSocialNotification(item))
                    {
                        FriendInviteInfo info = new FriendInviteInfo(item);
                        notificationInfos.Items.Add(info);
                    } else if (EventInfo.IsWorldNotification(item))
                    {
                        WorldInviteData info = new WorldInviteData(item);
                        notificationInfos.Items.Add(info);
                    } else if (EventInfo.IsAvatarNotification(item))
                    {
                    }
                }
                
                // The converted objects are stored as NotificationData, so the sort still reads
                // their createdAt values.
                SortNotificationItemsByCreatedAtDescending(notificationInfos.Items);
                
                return notificationInfos;
            }
            else
            {
                return null;
            }
        }
        
        public async Task<NotificationListData> GetAllUnreadNotificationsAsync(int limit = 0, string service = " ", string cursor = "")
        {
            ApiResponse<NotificationListData> response = JsonConvert.DeserializeObject<ApiResponse<NotificationListData>>(await _elrenexApi.ApiProfileRequest.GetAsync($"{NOTIFICATION_API}/unread?limit={limit}&service={service}&cursor={cursor}"));
            // Unlike GetAllNotificationsAsync, this returns the raw NotificationData items
            // without conversion, and returns an empty list as is.
            if (response?.Data != null)
            {
                foreach (NotificationData item in response.Data.Items)
                {
                    if (EventInfo.IsSocialNotification(item))
                    {
                        var data = JsonConvert.DeserializeObject<NotificationSocketData<FriendData>>(item.metadata);
                    }
                }
                // Sorts the server's own list in place, and that reply object is what gets
                // returned.
                SortNotificationItemsByCreatedAtDescending(response.Data.Items);
            }
            return response?.Data;
        }

        public async Task<bool> UpdateReadStatusForNotificationAsync(string notificationId)
        {
            var responseRes = await _elrenexApi.ApiProfileRequest.PutAsync($"{NOTIFICATION_API}/{notificationId}/read", "");
            // The && short-circuits, so a null reply yields false without any parsing.
            return responseRes != null && JsonConvert.DeserializeObject<ApiResponse<object>>(responseRes).IsSuccess;
        }

        public async Task<bool> UpdateReadStatusForListNotificationAsync(List<string> notificationIds)
        {
            // The body is a JSON object holding the ids under notification_ids; the bulk delete
            // below sends the same shape.
            string res = JsonConvert.SerializeObject(new NotificationIds()
            {
                notification_ids = notificationIds
            });   
            var responseRes = await _elrenexApi.ApiProfileRequest.PutAsync($"{NOTIFICATION_API}/bulk-read", res);
            return responseRes != null && JsonConvert.DeserializeObject<ApiResponse<object>>(responseRes).IsSuccess;
        }
        
        public async Task<bool> UpdateReadStatusForAllNotificationUnreadAsync()
        {
            var responseRes = await _elrenexApi.ApiProfileRequest.PutAsync($"{NOTIFICATION_API}/read-all", "");
            return responseRes != null && JsonConvert.DeserializeObject<ApiResponse<object>>(responseRes).IsSuccess;
        }

        public async Task<bool> DeleteNotificationByIdAsync(string notificationId)
        {
            var responseRes = await _elrenexApi.ApiProfileRequest.DeleteAsync($"{NOTIFICATION_API}/{notificationId}");
            return responseRes != null && JsonConvert.DeserializeObject<ApiResponse<object>>(responseRes).IsSuccess;
        }

        public async Task<string> DeleteNotificationByIdsAsync(List<string> notificationIds)
        {
            string res = JsonConvert.SerializeObject(new NotificationIds()
            {
                notification_ids = notificationIds
            });  
            // Unlike the other delete methods, this returns the raw reply string, which may be
            // null, and leaves parsing to the caller.
            return await _elrenexApi.ApiProfileRequest.DeleteAsync($"{NOTIFICATION_API}/bulk-delete", res);
        }
        
        public async Task<bool> DeleteAllNotificationAsync()
        {
            var responseRes = await _elrenexApi.ApiProfileRequest.DeleteAsync($"{NOTIFICATION_API}/delete-all");
            return responseRes != null && JsonConvert.DeserializeObject<ApiResponse<object>>(responseRes).IsSuccess;
        }
        
        public async Task<int> GetNotificationUnReadCountAsync(string service = " ")
        {
            int unReadCount = 0;
            // If the reply parses to null, the count stays 0, so a 0 result can mean either no
            // unread items or no usable reply.
            ApiResponse<int> markReadApiResponse = JsonConvert.DeserializeObject<ApiResponse<int>>(await _elrenexApi.ApiProfileRequest.GetAsync("/notifications/unread/count?service=" + service));

            if (markReadApiResponse != null)
            {
                unReadCount = markReadApiResponse.Data;
            }
            return unReadCount;
        }

        /// <summary>
        /// Sorts newest first: items created at 10:00 and 12:00 end up ordered 12:00, 10:00.
        /// RoundtripKind keeps the kind implied by the text, such as UTC for a trailing Z. Items
        /// with equal times keep their earlier order. The sorted copy is built before Clear, so a
        /// createdAt that is null or cannot be parsed throws and leaves the list untouched. The
        /// same list instance is refilled, so every holder of that reference sees the new order.
        /// </summary>
        public static void SortNotificationItemsByCreatedAtDescending(List<NotificationData> notificationItems)
        {
            var sorted = notificationItems
                .OrderByDescending(s => DateTime.Parse(s.createdAt, null, System.Globalization.DateTimeStyles.RoundtripKind))
                .ToList();
            notificationItems.Clear();
            notificationItems.AddRange(sorted);
        }
    }
}
