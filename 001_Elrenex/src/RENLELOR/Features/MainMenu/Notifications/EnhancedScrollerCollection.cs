/*
 * Holds one notification category's list state for the menu: its scroller and cell prefab, a page
 * size, every loaded notification and the unread ones. GetTypeString turns the category's
 * NotificationType into a lowercase filter string. GetListUnread rebuilds the unread list from the
 * full list on each call. TurnOn and TurnOff show or hide the scroller's GameObject.
 */
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using Elrenex._App.Shared.Datas.Notification;
using RENLELOR.Features.MainMenu.Notification;
using UnityEngine;

namespace RENLELOR.Features.MainMenu.Notifications
{
    [System.Serializable]
    public class EnhancedScrollerCollection
    {
        public NotificationMenuItem.NotificationType notificationType;
        [SerializeField]
        private int pageCount = 20;
        [SerializeField]
        private Sprite imageError;
        /// <summary>
        /// Nothing in this class sets this flag. It is changed only from outside, through
        /// LoadingNew.
        /// </summary>
        private bool _loadingNew;

        //dataset
        public EnhancedScroller scrollerList;
        public EnhancedScrollerCellView cellViewPrefab;
        public List<NotificationData> listAllNotificationDatas;
        /// <summary>
        /// Derived from listAllNotificationDatas and cleared by ReLoadListUnRead, so anything added
        /// to this list directly is lost on the next rebuild.
        /// </summary>
        public List<NotificationData> listUnread;

        public bool hasMoreData;

        public int PageCount
        {
            get => pageCount;
        }

        public bool LoadingNew
        {
            get { return _loadingNew; }
            set { _loadingNew = value; }
        }

        public string GetTypeString()
        {
            string _type;
            // ALL_TYPES gives an empty string. NONE (99) and any value not listed fall to the
            // default and give "none". For example, SOCIAL gives "social".
            switch (notificationType)
            {
                case NotificationMenuItem.NotificationType.ALL_TYPES:
                    _type = "";
                    break;
                case NotificationMenuItem.NotificationType.WORLD:
                    _type = "world";
                    break;
                case NotificationMenuItem.NotificationType.AVATAR:
                    _type = "avatar";
                    break;
                case NotificationMenuItem.NotificationType.SOCIAL:
                    _type = "social";
                    break;
                case NotificationMenuItem.NotificationType.EVENT:
                    _type = "event";
                    break;
                case NotificationMenuItem.NotificationType.SYSTEM:
                    _type = "system";
                    break;
                default:
                    _type = "none";
                    break;
            }

            return _type;
        }

        public void TurnOn() => scrollerList.gameObject.SetActive(true);
        public void TurnOff() => scrollerList.gameObject.SetActive(false);

        public List<NotificationData> GetListUnread()
        {
            // Rebuilding first makes the result follow the current isRead flags, such as one just
            // set by NotificationActionHandler.ReadNotificationAsync.
            ReLoadListUnRead();
            return listUnread;
        }

        /// <summary>
        /// Rebuild listUnread from listAllNotificationDatas.
        /// </summary>
        public void ReLoadListUnRead()
        {
            // Clearing before the empty check means an empty full list gives an empty unread list,
            // not the stale one.
            listUnread.Clear();
            if (listAllNotificationDatas.Count == 0)
            {
                return;
            }

            // Keeps the order of the full list. For example, items [A read, B unread, C unread]
            // give [B, C].
            foreach (NotificationData data in listAllNotificationDatas)
            {
                if (!data.isRead)
                {
                    listUnread.Add(data);
                }
            }
        }
    }
}
