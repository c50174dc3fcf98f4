using System;

namespace Elrenex._App.Shared.Datas.Notification
{
    /// <summary>The common part of a socket notification payload: its type.</summary>
    [Serializable]
    public class BaseNotificationData
    {
        public string type;
    }
}
