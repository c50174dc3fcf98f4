using System;
using System.Collections.Generic;

namespace Elrenex._App.Shared.Datas.Notification
{
    /// <summary>The body of the bulk read and bulk delete calls.</summary>
    [Serializable]
    public class NotificationIds
    {
        public List<string> notification_ids;
    }
}
