/*
 * Owns the notification WebSocket: it connects with an auth header, waits up to ten seconds for
 * the handshake, and routes incoming frames. Every non-ping frame is raised raw on
 * OnMessageReceived and is also dispatched to the callbacks in _eventHandlers whose key matches
 * the frame's data.event. The connectivity checker's static events drive it: losing the network
 * closes the socket, and regaining it reloads the stored token and retries
 * ConnectWithHandlersAsync with one-second pauses until a capped count is reached. Context-menu
 * methods inject sample messages straight into OnMessageReceived.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BestHTTP.WebSocket;
using Cysharp.Threading.Tasks;
using Elrenex.Core.Log;
using Elrenex.Core.Networking.Checker;
using Elrenex.Core.Networking.GraphQL;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Shared.Config.Network;
using Elrenex.Shared.Utils;
using UnityEngine;
using Newtonsoft.Json;
using System.Threading;
using VContainer;

namespace Elrenex.Shared.WebSocket
{
    using WebSocket = BestHTTP.WebSocket.WebSocket;

    public class WebSocketManager : MonoBehaviour
    {
        /// <summary>
        /// Minimal shape used only to read data.event from an incoming frame; all other JSON is
        /// ignored here.
        /// </summary>
        [Serializable]
        class WebSocketResponse
        {
            public WebSocketData data;
        }

        [Serializable]
        public class WebSocketData
        {
            public string @event;
        }

        /// <summary>
        /// Maps an event name to its callbacks. It is filled by ConnectWithHandlersAsync and never
        /// cleared between connections, only in OnDestroy.
        /// </summary>
        private Dictionary<string, Action<string>> _eventHandlers = new Dictionary<string, Action<string>>();
        private WebSocket _webSocket;
        [Inject]
        private ElrenexApi _elrenexApi;
        [Inject]
        [SerializeField]
        ElrenexNetworkConfig _elrenexNetworkConfig;
        [Inject]
        [SerializeField]
        NetworkConnectivityChecker _networkConnectivityChecker;

        /// <summary>
        /// A public delegate field, so subscribers use += and -=. It fires with the raw text of
        /// every non-ping frame and for each test message.
        /// </summary>
        public Action<string> OnMessageReceived;
        /// <summary>
        /// Created once with the component and cancelled only in OnDestroy, which aborts pending
        /// retry delays.
        /// </summary>
        CancellationTokenSource _reconnectSocketCts = new CancellationTokenSource();

        void OnEnable()
        {
            // These are static events, so the subscription is on the NetworkConnectivityChecker
            // class rather than on the injected instance.
            NetworkConnectivityChecker.OnConnectionLost += OnConnectionLost;
            NetworkConnectivityChecker.OnReconnected += OnReconnected;
        }

        void OnDisable()
        {
            NetworkConnectivityChecker.OnConnectionLost -= OnConnectionLost;
            NetworkConnectivityChecker.OnReconnected -= OnReconnected;
        }


        void OnConnectionLost()
        {
            // Closes the socket only if it is currently open (see CloseConnection).
            CloseConnection();
        }


        /// <summary>
        /// Starts retrying at count 3 against a cap of 10, which allows up to eight connect
        /// attempts with a one-second pause between failures.
        /// </summary>
        async void OnReconnected()
        {
            // NOTE
            // Nếu khi reconnect lại mà gặp lỗi "failed to WS connect" thì thử thực hiện api re-trigger lại việc kết nối WS lại !!!
            await ReconnectOnError(3);
        }


        /// <summary>
        /// Connect websocket giá trị trả về là bool
        /// </summary>
        /// <param name="handlers">Event handlers dictionary với key là tên event và value là callback</param>
        /// <returns>True nếu connect thành công, False nếu thất bại</returns>
        public async Task<bool> ConnectWithHandlersAsync(string headerKey, string headerValue, Dictionary<string, Action<string>> handlers = null)
        {
            try
            {
                // Nếu đang connecting thì phải đóng WS trước
                if (_webSocket != null)
                {
                    // Any existing socket is closed and replaced, whatever its state.
                    UnityEngine.Debug.LogWarning("WebSocket is already connected . Making new connection !!!");
                    _webSocket.Close();
                    // Clearing the field here means that if something below throws, no socket is
                    // left at all rather than the closed one.
                    _webSocket = null; // reset
                }

                if (handlers != null)
                {
                    foreach (var kvp in handlers)
                    {
                        // A new key takes the handler as is, while an existing key has it chained
                        // with +=. Handlers therefore accumulate across calls and never replace
                        // earlier ones.
                        if (!_eventHandlers.ContainsKey(kvp.Key))
                        {
                            _eventHandlers[kvp.Key] = kvp.Value;
                            continue;
                        }

                        _eventHandlers[kvp.Key] += kvp.Value;
                    }
                }

                var wsEndpoint = EnvExt.ResolveWebSocketEndpoint(_elrenexApi.CurrentConfig.Env);
                _webSocket = new WebSocket(new Uri(wsEndpoint));

                // The header must be added to the upgrade request before Open(); if
                // InternalRequest is null, the code only logs and still connects without the
                // header.
                if (_webSocket.InternalRequest != null)
                {
                    _webSocket.InternalRequest.AddHeader(headerKey, headerValue);
                }
                else
                {
                    LogHelper.LogWarning("InternalRequest is null; custom header may not be set.");
                }

                // These persistent handlers are attached to every new socket, so logging, error
                // closing and message routing apply to each connection.
                _webSocket.OnOpen += OnWebSocketOpen;
                _webSocket.OnMessage += OnWebSocketMessage;
                _webSocket.OnError += OnWebSocketError;
                _webSocket.OnClosed += OnWebSocketClosed;
                _webSocket.Open();

                LogHelper.Log("WebSocket connection initiated");

                // tcs turns the first open, error or close event into this method's bool result.
                var tcs = new TaskCompletionSource<bool>();

                // Waiting for OnOpen, OnError, OnClosed
                _webSocket.OnOpen += (ws) =>
                {
                    // TrySetResult is used so that whichever event arrives second is silently
                    // ignored instead of throwing.
                    tcs.TrySetResult(true);
                };

                _webSocket.OnError += (ws, error) =>
                {
                    tcs.TrySetResult(false);
                };

                _webSocket.OnClosed += (ws, code, message) =>
                {
                    tcs.TrySetResult(false);
                };

                // Maximium 10s connect 
                var completedTask = await Task.WhenAny(tcs.Task, Task.Delay(10_000));
                // Task.WhenAny completes with whichever finishes first: the handshake result or
                // the 10,000 ms delay. For example, an open after 2 s returns true, while no event
                // within 10 s falls through to the timeout path.
                if (completedTask == tcs.Task)
                {
                    return await tcs.Task;
                }

                LogHelper.LogError("WebSocket connection timed out");
                // The socket object stays in _webSocket after a timeout; only the result reports
                // failure.
                return false;
            }
            catch (Exception ex)
            {
                LogHelper.LogError("WebSocket connection failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Closes the WebSocket connection if it exists and is open.
        /// </summary>
        public void CloseConnection()
        {
            // Only an open socket is closed and cleared. A socket that is still connecting or
            // already closed stays in _webSocket, unlike in Disconnect, which clears it
            // regardless.
            if (_webSocket != null && _webSocket.IsOpen)
            {
                _webSocket.Close();
                _webSocket = null;
                LogHelper.LogWarning("WS CloseConnection Ok !!!");
            }
            else
            {
                LogHelper.LogWarning("Can't CloseConnection cause WS not connected !!!");
            }
        }

        void OnWebSocketOpen(WebSocket ws)
        {
            LogHelper.Log("WebSocket connection opened");
        }

        [ContextMenu("SendJoinCustomServer")]
        public async void SendJoinCustomServer()
        {
            // Context-menu helper: after 800 ms it feeds a hand-built match_found message whose
            // session is FusionConfigInfo.worldId, so the dispatch path can run without a server.
            await Task.Delay(800);

            string message =
                "{\"action_status\":\"PENDING\",\"data\":{\"data\":{\"message\":\"Match found! You can now join the VR world.\",\"port\":27017,\"serverIP\":\"203.0.113.10\",\"session\":\"" +
                _elrenexNetworkConfig.FusionConfigInfo.worldId +
                "\",\"success\":true,\"timestamp\":1770866533600,\"type\":\"match_found\"},\"event\":\"match_found\"},\"event\":\"match_found\",\"is_actionable\":true}";
            // This goes straight to OnMessageReceived and skips OnWebSocketMessage, so
            // _eventHandlers are not invoked; the same holds for the other test helpers.
            OnMessageReceived?.Invoke(message);
        }

        [ContextMenu("Dump AndFriend socket")]
        public void CallTestAndFriendMessage()
        {
            string mess =
                "{\"data\":{\"created_at\":\"2025-10-28T03:06:03.655621417Z\",\"invitation_id\":\"d4f76b97-ec6b-4b46-a563-8765052fe17b\",\"message\":\"Alex sent you a friend invite\",\"nick_name\":\"Alex\",\"notification_id\":\"c527e9bb-aa9b-4ff1-8814-821ba3ab9f07\",\"receiver_id\":\"766924150974582784\",\"region\":\"asia\",\"sender_id\":\"763702782745251840\",\"status\":\"pending\",\"thumbnail\":\"https://api.readyplayer.me/v1/avatars/68e77ab99f7e763dce1bac0b.png\",\"type\":\"friends.invite.sent\"},\"event\":\"friends.invite.sent\"}";
            // Sends a fixed friend-invite message to OnMessageReceived listeners.
            OnMessageReceived?.Invoke(mess);
        }

        /// <summary>
        /// Inspector-editable text that TestCustomMsg sends unchanged, including when it is null or
        /// empty.
        /// </summary>
        [SerializeField] string cumtomSocketMsg;

        [ContextMenu("Dump custom msg")]
        public void TestCustomMsg()
        {
            OnMessageReceived?.Invoke(cumtomSocketMsg);
        }

        void OnWebSocketMessage(WebSocket ws, string message)
        {
            // Any frame containing "token" is logged as redacted, so auth payloads stay out of the
            // log.
            LogHelper.Log(message != null && message.Contains("token") ? "Received message: [redacted]" : $"Received message: {message}");

            // A frame that is exactly "ping" is dropped before any listener sees it.
            if (!string.IsNullOrEmpty(message) && message.Equals("ping")) return;

            // Listeners get the raw text before and regardless of parsing, so they still receive
            // frames that fail the lookup below.
            OnMessageReceived?.Invoke(message);

            try
            {
                // A frame that is not JSON throws here and is only logged by the catch; routing by
                // event does not happen for it.
                var response = JsonConvert.DeserializeObject<WebSocketResponse>(message);
                
                // A frame without a data object throws a NullReferenceException on response.data,
                // which the catch reports as a parse failure.
                if (response != null && !string.IsNullOrEmpty(response.data.@event) && _eventHandlers.ContainsKey(response.data.@event))
                {
                    _eventHandlers[response.data.@event]?.Invoke(message);
                }
                else
                {
                    // An empty or unregistered event name is only logged; the frame has already
                    // gone to OnMessageReceived.
                    LogHelper.LogWarning($"No handler registered for event: {response?.data.@event ?? "unknown"}");
                }
            }
            catch (Exception e)
            {
                LogHelper.LogError("Failed to parse WebSocket message: " + e.Message);
            }
        }

        void OnWebSocketError(WebSocket ws, string error)
        {
            LogHelper.LogError($"WebSocket error: {error} ");

            // An error only closes the socket; within this class, reconnection starts only from
            // OnReconnected.
            CloseConnection();
        }

        async Task ReconnectOnError(int connectionCount)
        {
            // The token is loaded from storage on every attempt; if nothing is stored, the retry
            // chain stops at once.
            TokenInfo tokenInfo = await _elrenexApi.TokenStorage.LoadAsync();
            if (tokenInfo == null)
            {
                Debug.LogError("[WebSocketManager] TokenStorage.LoadAsync() returned null !!!");
                return;
            }


            // Same header as at login: the access token with the "Bearer " prefix.
            var connectResult = await ConnectWithHandlersAsync("Authorization", "Bearer " + tokenInfo.AccessToken);
            // For example, starting at count 3, failures at 3 through 9 each wait 1 s and recurse,
            // and a failure at count 10 returns. That makes eight attempts in total, and the first
            // success ends the chain.
            if (connectResult == false)
            {
                // Stop when connection count reach 10
                if (connectionCount >= 10)
                    return;

                // Once _reconnectSocketCts has been cancelled, this delay throws
                // TaskCanceledException instead of continuing.
                await Task.Delay(1000, _reconnectSocketCts.Token);
                connectionCount++;
                // Each retry is a recursive await, so the outer call completes only after the
                // whole chain ends.
                await ReconnectOnError(connectionCount);
            }
        }

        void OnWebSocketClosed(WebSocket ws, ushort code, string message)
        {
            LogHelper.Log($"WebSocket closed. Code: {code}, Message: {message}");
        }

        public void SendMessage(string message)
        {
            // Text is only sent on an open socket; otherwise the message is discarded with a
            // warning.
            if (_webSocket != null && _webSocket.IsOpen)
            {
                _webSocket.Send(message);
                LogHelper.Log($"Sent message: {message}");
            }
            else
            {
                LogHelper.LogWarning("Cannot send message: WebSocket is not connected");
            }
        }

        public void Disconnect()
        {
            try
            {
                if (_webSocket != null)
                {
                    if (_webSocket.IsOpen)
                    {
                        _webSocket.Close();
                        LogHelper.Log("WebSocket connection closed");
                    }
                    // The field is cleared whether or not the socket was open, unlike in
                    // CloseConnection.
                    _webSocket = null;
                }
                else
                {
                    LogHelper.Log("No WebSocket connection to close");
                }
            }
            catch (Exception e)
            {
                LogHelper.LogError("Failed to close WebSocket connection: " + e.Message);
            }
        }

        void OnDestroy()
        {
            // Disconnect has already nulled _webSocket, so the CloseConnection call below only
            // logs that nothing is connected.
            Disconnect();
            _eventHandlers?.Clear();
            // Cancelling stops any pending one-second retry delay from ReconnectOnError.
            _reconnectSocketCts?.Cancel();
            CloseConnection();
        }
    }
}
