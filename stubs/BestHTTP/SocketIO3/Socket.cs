// Stand-in for BestHTTP's Socket.IO Socket: event subscriptions handed on to the SocketIOClient package.
using System;
using System.Threading;
using BestHTTP.SocketIO3.Events;

namespace BestHTTP.SocketIO3
{
    public class Socket
    {
        private readonly SocketIOClient.SocketIO _client;
        private readonly SynchronizationContext _context;

        internal Socket(SocketIOClient.SocketIO client, SynchronizationContext context)
        {
            _client = client;
            _context = context;
        }

        public string Id => _client.Id;

        public void On<T>(string eventName, Action<T> callback)
        {
            _client.On(eventName, response => Post(() => callback(response.GetValue<T>())));
        }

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

        private void Post(Action action)
        {
            if (_context != null) _context.Post(_ => action(), null);
            else action();
        }
    }
}
