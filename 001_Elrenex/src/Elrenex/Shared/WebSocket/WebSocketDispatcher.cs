using System;
using Elrenex.Features.Client.Notifications;
using Elrenex.Shared.WebSocket.Notifications;
using UnityEngine;
using VContainer;

namespace Elrenex.Shared.WebSocket
{
    /// <summary>
    /// Routes every raw message from the WebSocketManager on the same GameObject to the
    /// notification scheduler, and flags a few event kinds as critical.
    /// </summary>
    public class WebSocketDispatcher : MonoBehaviour
    {
        [Inject]
        NotificationScheduler _notificationScheduler;
        WebSocketManager _webSocketManager;

        void Awake()
        {
            // Without a WebSocketManager on this GameObject, the field is null and OnEnable
            // throws.
            _webSocketManager = GetComponent<WebSocketManager>();
        }

        void OnEnable()
        {
            _webSocketManager.OnMessageReceived += OnMessageReceived;
        }

        void OnDisable()
        {
            _webSocketManager.OnMessageReceived -= OnMessageReceived;
        }

        /// <summary>
        /// Handles incoming WebSocket messages.
        /// Categorizes the message (critical vs non-critical)
        /// and adds it to the appropriate notification queue.
        /// </summary>
        /// <param name="message">Raw JSON string message from the WebSocket server</param>
        void OnMessageReceived(string message)
        {
            // Skip empty messages or messages without an event
            if (string.IsNullOrEmpty(message) || !message.Contains("event")) return;

            // Critical events: must be processed immediately (e.g., joining a world, auth success)
            // These events should not be queued or delayed.
            if (message.Contains("match_found") || message.Contains("auth_timeout") || message.Contains("auth_success") || message.Contains("auth_error"))
            {
                // The true flag marks the message as critical. The test is a plain substring match
                // on the raw JSON, so the name may appear anywhere in the text.
                _notificationScheduler.Add(message, true);
                return;
            }

            // Non-critical events: can be queued and processed sequentially with UI animation support
            _notificationScheduler.Add(message);
        }
    }
}
