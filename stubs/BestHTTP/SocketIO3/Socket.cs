// Stand-in for BestHTTP's Socket.IO Socket: event subscriptions handed on to the SocketIOClient package; as in BestHTTP,
// callbacks come on the main thread (the engine's frame loop).
using System;
using BestHTTP.SocketIO3.Events;

namespace BestHTTP.SocketIO3
{
    public class Socket
    {
        private readonly SocketIOClient.SocketIO _client;

        internal Socket(SocketIOClient.SocketIO client)
        {
            _client = client;
        }

        public string Id => _client.Id;

        public void On<T>(string eventName, Action<T> callback)
        {
            _client.On(eventName, response => Post(() => callback(response.GetValue<T>())));
        }

        /// <summary>
        /// Only Connect, Disconnect and ConnectError subscribe anything here, and only a
        /// ConnectResponse argument (holding the client id) is built; any other argument type
        /// arrives as its default.
        /// </summary>
        public void On<T>(SocketIOEventTypes type, Action<T> callback)
        {
            T Arg() => typeof(T) == typeof(ConnectResponse) ? (T)(object)new ConnectResponse { sid = _client.Id } : default;
            switch (type)
            {
                case SocketIOEventTypes.Connect:
                    _client.OnConnected += (_, _) => Post(() => callback(Arg()));
                    break;
                case SocketIOEventTypes.Disconnect:
                    _client.OnDisconnected += (_, _) => Post(() => callback(Arg()));
                    break;
                case SocketIOEventTypes.ConnectError:
                    _client.OnError += (_, _) => Post(() => callback(Arg()));
                    break;
            }
        }

        private static void Post(Action action) => UnityEngine.UnitySynchronizationContext.Instance.Post(_ => action(), null);
    }
}
