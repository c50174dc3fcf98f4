/*
 * Connects a bot process to a WebSocket control server, reports its status there and hands the
 * server's commands to a BOTCommander. On Awake it makes sure botServerIp.txt exists beside the
 * executable, then, when auto-start is on, Connect reads the host from that file. Connect builds a
 * query string with the bot id, region, controller id and process id, and opens the socket on a
 * worker thread. Opening the socket sends an INFO status of STARTING, and SetBotCommander later
 * sends READY. Incoming frames are parsed into Message and dispatched by Id, and OnDestroy and
 * OnApplicationQuit both close the socket through Terminate.
 */
using System;
using UnityEngine;
using System.IO;
using Newtonsoft.Json;
using WebSocketSharp;
using Elrenex.Core.Common.Utils;
using Elrenex.Core.Foundation;
using System.Diagnostics;
using Elrenex.Features.Server.Cmd;
using Elrenex.Shared.Utils;
using Elrenex.Core.Log;
using Elrenex.Core.Player;

namespace Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.Scripts
{
    public class BotServerCommunicator : SingletonMonoBehaviour<BotServerCommunicator>
    {
        /// <summary>
        /// Receives every dispatched command; messages that arrive while it is null are logged and
        /// dropped. It is set in the inspector or by SetBotCommander.
        /// </summary>
        [SerializeField] private BOTCommander m_BotController;
        [SerializeField] private bool m_AutoStart = true;
        /// <summary>
        /// When true, every Connect call replaces m_BotId with a fresh GUID, so a reconnect reaches
        /// the server under a new id.
        /// </summary>
        [SerializeField] private bool m_AutoUUID = true;
        [SerializeField] private string m_Host = "ws://localhost:7001";
        [SerializeField] private string m_BotId = System.Guid.NewGuid().ToString();
        [SerializeField] private string m_Region = "asia";
        [SerializeField] private string m_ControllerId = "dummy";
        private bool m_Terminated;
        private WebSocket client;

        private void Awake()
        {
            CreateFileBotServerIp();
            if (m_AutoStart)
            {
                Connect();
            }
        }

        private void OnDestroy()
        {
            Terminate();
        }

        public void Connect()
        {
            // The host comes from the file beside the executable each time; an empty file keeps
            // the serialized default.
            var fileHost = GetServerBotIp();
            if (!string.IsNullOrWhiteSpace(fileHost))
            {
                m_Host = fileHost.Trim();
            }

            // Closing and dropping the previous socket first leaves this component holding at most
            // one client after repeated Connect calls.
            Disconnect();
            if (m_AutoUUID)
            {
                m_BotId = System.Guid.NewGuid().ToString();
            }

            // The region and controller id from the command line replace the serialized values
            // only when the argument is present and non-empty.
            var regionArg = CommandLineUtils.GetCommandArgument("-region");
            if (!string.IsNullOrEmpty(regionArg))
            {
                m_Region = regionArg;
            }
            var controllerIdArg = CommandLineUtils.GetCommandArgument("-controllerId");
            if (!string.IsNullOrEmpty(controllerIdArg))
            {
                m_ControllerId = controllerIdArg;
            }
            LogHelper.Log($"Region: {m_Region}, ControllerId: {m_ControllerId}");
            client = new WebSocket(m_Host + $"?id={m_BotId}"
                                  + $"&region={m_Region}"
                                  + $"&controllerId={m_ControllerId}"
                                  + $"&pId={Process.GetCurrentProcess().Id}");
            client.OnOpen += OnReady;
            client.OnError += OnError;
            client.OnMessage += OnRawMessageReceived;
            client.OnClose += (sender, evt) =>
            {
            };
            // Connection is asynchronous; Send and UpdateBotStatus before OnOpen act on a socket
            // that is not yet open. The library's ConnectAsync starts its work with a delegate
            // BeginInvoke, which .NET does not support, so the blocking Connect runs on a worker.
            System.Threading.Tasks.Task.Run(client.Connect);
        }

        /// <summary>
        /// Serializes the message with Compile; Connect must have run first so that client is set.
        /// </summary>
        public void Send(Message remoteMessage)
        {
            client.Send(remoteMessage.Compile());
        }

        private void OnReady(object sender, EventArgs e)
        {
            LogHelper.Log("Communicator ready");
            UpdateBotStatus(false);
        }

        /// <summary>
        /// Message.Parse returns null when deserialization throws, so a malformed frame is logged
        /// and then ignored.
        /// </summary>
        private void OnRawMessageReceived(object sender, MessageEventArgs e)
        {
            LogHelper.Log($"OnRawMessageReceived {e.Data}");
            var msg = Message.Parse(e.Data);
            if (msg == null)
            {
                return;
            }
            OnMessageReceived(msg);
        }

        /// <summary>
        /// Ids other than the four handled here are ignored. A missing argument key throws from the
        /// dictionary indexer.
        /// </summary>
        private void OnMessageReceived(Message remoteMessage)
        {
            LogHelper.Log($"OnMessageReceived {remoteMessage}");
            if (m_BotController == null)
            {
                LogHelper.LogError("[BOT] Not ready yet !!!");
                return;
            }
            if (remoteMessage.Id == "BOT_MOVE")
            {
                // Position must be a JSON object and speed a JSON number; other shapes throw a cast
                // exception.
                var targetPos = ((Newtonsoft.Json.Linq.JObject)remoteMessage.Args["position"]).ToObject<Vector3>();
                // Json.NET stores primitive values in an object dictionary as long or double, and
                // Convert.ToSingle accepts either, so speed 2 becomes 2f.
                var speed = Convert.ToSingle(remoteMessage.Args["speed"]);
                m_BotController.RPC_MoveToPosition(targetPos, speed);
            }
            else if (remoteMessage.Id == "BOT_TELEPORT")
            {
                var targetPos = ((Newtonsoft.Json.Linq.JObject)remoteMessage.Args["position"]).ToObject<Vector3>();
                m_BotController.RPC_SetTargetPosition(targetPos);
            }
            else if (remoteMessage.Id == "BOT_SPEAK")
            {
                // A JSON string arrives as a plain .NET string, so ToString returns the text
                // without quotes. Nested objects arrive as JObject, which is why position is cast
                // above.
                var key = remoteMessage.Args["key"].ToString();
                m_BotController.Speak(key);
            }
            else if (remoteMessage.Id == "BOT_CHANGE_AVATAR")
            {
                var key = remoteMessage.Args["prefabKey"].ToString();
                m_BotController.ChangeAvatar(key);
            }
        }

        void OnError(object sender, WebSocketSharp.ErrorEventArgs e)
        {
            LogHelper.LogError($"OnError {e}");
        }

        /// <summary>
        /// The null-conditional Close lets this run when no socket exists. Afterwards client is
        /// null until the next Connect.
        /// </summary>
        public void Disconnect()
        {
            LogHelper.Log("Disconnect");
            client?.Close();
            client = null;
        }

        /// <summary>
        /// Runs from both OnDestroy and OnApplicationQuit, so it can run twice; the second run
        /// finds client already null.
        /// </summary>
        public void Terminate()
        {
            LogHelper.Log("Terminate");
            m_Terminated = true;
            Disconnect();
        }

        private void OnApplicationQuit()
        {
            Terminate();
        }

        /// <summary>
        /// Returns the raw file text, which may carry whitespace or a newline that Connect trims
        /// off. A missing file is logged and yields an empty string.
        /// </summary>
        private string GetServerBotIp()
        {
            var urlPath = Path.Combine(AppUtils.GetExecutableFolder(), "botServerIp.txt");
            if (File.Exists(urlPath))
            {
                var url = File.ReadAllText(urlPath);
                return url;
            }
            else
            {
                LogHelper.LogError("Cannot find file at path " + urlPath);
            }
            return string.Empty;
        }

        /// <summary>
        /// Dispose releases the handle of the new empty file straight away, so the later
        /// ReadAllText can open it.
        /// </summary>
        void CreateFileBotServerIp()
        {
            var urlPath = Path.Combine(AppUtils.GetExecutableFolder(), "botServerIp.txt");
            if (!File.Exists(urlPath))
            {
                File.Create(urlPath).Dispose();
            }
        }

        /// <summary>
        /// Assigning the commander comes first, so READY is only reported once commands can be
        /// acted on.
        /// </summary>
        public void SetBotCommander(BOTCommander botCommander)
        {
            m_BotController = botCommander;
            UpdateBotStatus(true);
        }

        /// <summary>
        /// Sends a BotStatusData with id INFO and a status of READY or STARTING, plus the email
        /// argument.
        /// </summary>
        private void UpdateBotStatus(bool isReady)
        {
            var jsonObject = JsonConvert.SerializeObject(new BotStatusData()
            {
                id = "INFO",
                args = new Args()
                {
                    status = isReady ? "READY" : "STARTING",
                    email = GetEmail()
                }
            });

            LogHelper.Log($"[BOT] Update status : {jsonObject}");

            client.Send(jsonObject);
        }
        /// <summary>
        /// Reads the -email command-line argument again on every status update.
        /// </summary>
        private string GetEmail()
        {
            string email = CommandLineUtils.GetCommandArgument("-email");
            return email;
        }
    }
}
