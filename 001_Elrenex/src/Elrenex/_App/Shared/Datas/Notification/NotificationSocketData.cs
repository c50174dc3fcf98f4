using System;

namespace Elrenex._App.Shared.Datas.Notification
{
    /// <summary>A notification's typed payload (socket data, or a notification's metadata).</summary>
    [Serializable]
    public class NotificationSocketData<T>
    {
        public string type;
        public T data;
    }
}
