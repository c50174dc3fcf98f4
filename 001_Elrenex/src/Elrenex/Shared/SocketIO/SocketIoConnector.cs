/*
 * Opens an authenticated Socket.IO connection once login succeeds, and lets callers listen for
 * server events after the socket is up. SetupSocketClient runs from the ElrenexApi login event
 * subscribed in OnEnable. It builds a SocketManager for the environment's WebSocket endpoint,
 * sends the access token as a Bearer header, and registers connect, disconnect and error handlers
 * that keep _isSocketConnected current. ListenEvent waits on that flag before adding its handler,
 * so ListenSessionFromMasterServer can be called before the connection exists.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BestHTTP.SocketIO3;
using BestHTTP.SocketIO3.Events;
using BestHTTP.SocketIO3.Transports;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Elrenex.Core.Log;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Core.SocketIO.Data;
using Elrenex.Shared.Config.Network;
using Elrenex.Shared.DataStorage;
using Elrenex.Shared.Utils;
using UnityEngine;
using VContainer;

namespace Elrenex.Shared.SocketIO
{
    public class SocketIoConnector : MonoBehaviour
    {
        [Inject]
        [SerializeField]
        ElrenexNetworkConfig _elrenexNetworkConfig;
        [Inject]
        [SerializeField]
        ClientDataStorage _clientDataStorage;
        [Inject]
        ElrenexApi _elrenexApi;

        SocketManager _manager;
        bool _isSocketConnected;

        void OnEnable()
        {
            // The subscription only exists while the component is enabled, so a login that
            // completes while it is disabled opens no socket.
            _elrenexApi.HandleLoginResponse += SetupSocketClient;
        }

        void OnDisable()
        {
            _elrenexApi.HandleLoginResponse -= SetupSocketClient;
        }

        void SetupSocketClient(Api.Auth.Types.UserCredential userCredential)
        {
            // Only SocketException is caught here; any other exception thrown during setup
            // propagates to whoever raised the login event.
            try
            {
                // Kiểm tra ngay lúc đầu, nếu là null thì return luôn, tránh tốn code bên dưới
                if (userCredential.credential == null)
                {
                    // A login result with no credential leaves any earlier _manager and the
                    // connection flag untouched.
                    return;
                }

                // Create and setup SocketOptions
                SocketOptions options = new SocketOptions();
                // The connection goes straight to the WebSocket transport, and the timeout is set
                // to one minute.
                options.ConnectWith = TransportTypes.WebSocket;
                options.Timeout = TimeSpan.FromMinutes(1);

                // Set token
                options.HTTPRequestCustomizationCallback = (manager, request) =>
                {
                    // The token is read from userCredential inside this closure each time a
                    // request is customised.
                    request.AddHeader("Authorization", "Bearer " + userCredential.credential.accessToken);
                    return;
                };

                // The socket lives beside the notification WebSocket of the current environment.
                _manager = new SocketManager(new Uri(EnvExt.ResolveWebSocketEndpoint(_elrenexApi.CurrentConfig.Env)), options);

                // Register handler for successful connection event
                _manager.Socket.On<ConnectResponse>(SocketIOEventTypes.Connect, async (resp) =>
                {
                    LogHelper.Log("SOCKET.IO CONNECTED");
                    // This Connect handler is the only place the flag becomes true; ListenEvent
                    // stays blocked until it runs.
                    _isSocketConnected = true;
                    return;
                });

                // Register handler for disconnection event
                _manager.Socket.On<ConnectResponse>(SocketIOEventTypes.Disconnect, resp =>
                {
                    LogHelper.Log("SOCKET.IO DISCONNECTED !!!");
                    _isSocketConnected = false;
                    return;
                });

                // Register handler for connnection error event
                _manager.Socket.On<ConnectResponse>(SocketIOEventTypes.ConnectError, resp =>
                {
                    LogHelper.LogError("SOCKET.IO Connect failed !!!", this.gameObject);
                    // Disconnect and ConnectError both clear the flag, so ListenEvent calls made
                    // after a drop wait again until the next Connect.
                    _isSocketConnected = false;
                    return;
                });

                // Open the Socket.IO Server
                _manager.Open();
            }
            catch (System.Net.Sockets.SocketException e)
            {
                LogHelper.LogError("Connect SOCKET.IO failed !!! " + e.Message);
            }
        }

        async Task ListenEvent<T>(string eventName, Action<T> onReceive)
        {
            // UniTask.WaitUntil re-checks the flag every player-loop frame and has no timeout, so
            // without a connection this await never completes.
            await UniTask.WaitUntil(() => _isSocketConnected);
            // register matchmaking event and push 3D data
            _manager.Socket.On<T>(eventName, (receivedData) =>
            {
                // If onReceive is null, received payloads are simply dropped.
                onReceive?.Invoke(receivedData);
            });
            
            LogHelper.Log($"[Socket] Listening event {eventName}");
            LogHelper.Log($"[Socket] Id : {_manager.Socket.Id}");
        }

        public async void ListenSessionFromMasterServer(Action<SessionSocketData> onReceive)
        {
            // Listens for the hyphenated "match-found" event typed as SessionSocketData; because
            // this method is async void, the caller gets no task to await.
            await ListenEvent<SessionSocketData>(
                "match-found",
                onReceive
            );
        }
    }
}
