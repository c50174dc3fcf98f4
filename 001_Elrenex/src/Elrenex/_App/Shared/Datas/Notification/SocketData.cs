using System;

namespace Elrenex._App.Shared.Datas.Notification
{
    /// <summary>A notification WebSocket message: the event name and its data.</summary>
    [Serializable]
    public class SocketData<T>
    {
        public string @event;
        public T data;
    }
}
