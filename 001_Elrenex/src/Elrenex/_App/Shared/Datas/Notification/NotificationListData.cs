/*
 * Changes the Items list in place, matching notifications by notificationId and skipping null
 * entries in every query. Nothing here changes Total, HasMore or NextCursor, so they keep the
 * values the last page set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Elrenex._App.Shared.Datas.Notification
{
    /// <summary>A page of notifications with its paging state, kept and updated in place by the notification cache.</summary>
    [Serializable]
    public class NotificationListData
    {
        [JsonProperty("items")] public List<NotificationData> Items { get; set; } = new List<NotificationData>();
        [JsonProperty("has_more")] public bool HasMore { get; set; }
        [JsonProperty("next_cursor")] public string NextCursor { get; set; }
        [JsonProperty("total")] public int Total { get; set; }

        public List<NotificationData> GetUnReadNotifications()
        {
            // Returns a new list holding the same notification objects, so changing one also
            // changes the cached page.
            return Items.Where(n => n != null && !n.isRead).ToList();
        }

        public void RemoveNotificationData(string notificationId)
        {
            // Removes every entry with that id, not only the first.
            Items.RemoveAll(n => n != null && n.notificationId == notificationId);
        }

        /// <summary>Replaces the notification with the same id, or puts it first when it is new.</summary>
        public void UpdateNotificationData(NotificationData notificationData)
        {
            if (notificationData == null) return;
            int index = Items.FindIndex(n => n != null && n.notificationId == notificationData.notificationId);
            // Only the first match is replaced; a new notification goes to the front.
            if (index >= 0) Items[index] = notificationData;
            else Items.Insert(0, notificationData);
        }

        public void ReadNotification(string notificationId, bool isRead)
        {
            // Sets the flag on every entry with that id. An unknown id changes nothing.
            foreach (var notification in Items.Where(n => n != null && n.notificationId == notificationId))
            {
                notification.isRead = isRead;
            }
        }

        public void ReadAllNotifications()
        {
            foreach (var notification in Items.Where(n => n != null))
            {
                notification.isRead = true;
            }
        }
    }
}
