/*
 * Routes event messages between one child component and parent objects. Outbound, it turns
 * configured targets into EventMessageData sent to one object by id, to every object
 * GameEventManager knows, or to the local player. Inbound, it maps trigger names and payloads onto
 * start, stop and reset calls of the attached ChildComponentControllerBase. Setup order matters:
 * Awake caches GameEventManager, SetChildComponentController must supply the controller before
 * messages arrive, and SetEventMsgData adds a MessageEventHandler that registers send callbacks
 * back here.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Elrenex.Core.GameState;
using Elrenex.Core.Log;
using Elrenex.Features.Server.Sync.Data;
using Elrenex.Features.Sync.Event;
using Elrenex.Shared.Network.Player;
using Elrenex.Shared.VContainer;
using UnityEngine;
using EventMessageData = Elrenex.Features.Sync.Event.EventMessageData;

namespace Elrenex.Features.Server.Sync.ChildComponent.Event
{
    public class ChildComponentEventControllerBase : MonoBehaviour
    {
        /// <summary>
        /// Fetched in Awake; used both to look up one object by id and to enumerate every
        /// registered parent object.
        /// </summary>
        private GameEventManager _gameEventManager;
        /// <summary>
        /// Null until SetEventMsgData runs, and HandleBasicCommandTrigger dereferences it, so the
        /// configuration must be set before basic commands arrive.
        /// </summary>
        private MessageEventHandler _msgEventHandler;
        /// <summary>
        /// Resolved through the scope singleton on every access, so InGameLifeTimeScope.Instance
        /// must already exist when Awake runs.
        /// </summary>
        private InGamePresenter inGamePresenter => InGameLifeTimeScope.Instance.InGamePresenter;
        protected ChildComponentControllerBase ChildComponentBase;
        protected event Action OnAreaTriggerStart;
        protected event Action OnAreaTriggerStop;
        /// <summary>
        /// Filled by RegisterEventTriggerCallBack with send actions for the "OnEventStart" and
        /// "OnEventStop" triggers.
        /// </summary>
        public Action OnStartComponent;
        public Action OnStopComponent;
        public ParentObjectEventController ParentObjectEventController => GetComponentInParent<ParentObjectEventController>();
        public MessageEventHandler MessageHandler => _msgEventHandler;

        public void SetChildComponentController(ChildComponentControllerBase componentControllerBase)
        {
            ChildComponentBase = componentControllerBase;
        }

        /// <summary>
        /// Area-trigger subscribers take priority: once RegisterAreaTriggerStart has added any
        /// handler, the send actions in OnStartComponent are no longer returned.
        /// </summary>
        public Action GetTriggerStartCallBack()
        {
            return OnAreaTriggerStart ?? OnStartComponent;
        }

        public Action GetTriggerStopCallBack()
        {
            return OnAreaTriggerStop ?? OnStopComponent;
        }

        public void RegisterAreaTriggerStart(Action onAreaTriggerStart)
        {
            OnAreaTriggerStart += onAreaTriggerStart;
        }

        public void RegisterOnAreaTriggerStop(Action onAreaTriggerStop)
        {
            OnAreaTriggerStop += onAreaTriggerStop;
        }
        public void TriggerAreaEventStart()
        {
            OnAreaTriggerStart?.Invoke();
        }

        public void TriggerAreaEventStop()
        {
            OnAreaTriggerStop?.Invoke();
        }

        private void Awake()
        {
            // The manager is cached before AwakeOverride, so subclasses can use it in their own
            // setup.
            _gameEventManager = inGamePresenter.GetManager<GameEventManager>();
            AwakeOverride();
        }

        protected virtual void AwakeOverride() {}

        /// <summary>
        /// Target sends to one id, Trigger sends to every known object, and Player hands the
        /// trigger and message to the local player's command receiver; other values are only
        /// logged.
        /// </summary>
        private void SendEventMessageToTarget(Data.Target targetData)
        {
            switch (targetData.broadcastType)
            {
                case EventMsgTargetType.Target:
                    SendToSpecificTarget(targetData);
                    break;
                case EventMsgTargetType.Trigger:
                    SendToTargetInAreaWithTags(targetData);
                    break;
                case EventMsgTargetType.Player:
                    PlayerCommandTriggerReceiver.OnLocalPlayerHandleCommand(targetData.sendTrigger, targetData.message);
                    break;
                default:
                    LogHelper.LogError("Not found [eventMsgTargetType] " + targetData.broadcastType);
                    break;
            }
        }

        /// <summary>
        /// No area test happens here; ParentObjectEventController.SendMessage drops receivers whose
        /// tags do not match broadcastTags.
        /// </summary>
        private void SendToTargetInAreaWithTags(Data.Target targetData)
        {
            var allObject = _gameEventManager.GetAllObject();
            foreach (var parentObjectEventController in allObject)
            {
                SendData(parentObjectEventController, targetData);
            }

        }

        private void SendToSpecificTarget(Data.Target targetData)
        {
            if (_gameEventManager.GetSyncObjectById(targetData.targetObjectId,
                    out var parentObjectEventController))
            {
                SendData(parentObjectEventController, targetData);
            }
            else
            {
                LogHelper.LogError("Target message is not available !!! " + targetData.targetObjectId);
            }
        }

        public void SetEventMsgData(JObject componentData)
        {
            // AddComponent runs the handler's Awake at once on an active object, so it finds this
            // controller before SetData registers callbacks back on it.
            _msgEventHandler = gameObject.AddComponent<MessageEventHandler>();
            _msgEventHandler.SetData(componentData);
        }

        private void SendData(ParentObjectEventController parentObjectEventController, Data.Target targetData)
        {
            if (parentObjectEventController == null)
            {
                return;
            }

            var targetObjectId = targetData.targetObjectId;
            
            // An empty target id becomes the receiver's own id, so SendMessage handles it locally
            // instead of forwarding it; e.g. id "" sent to object "door1" is addressed to "door1".
            if (string.IsNullOrEmpty(targetObjectId))
            {
                targetObjectId = parentObjectEventController.ObjectId;
            }
            
            var msg = new EventMessageData
            {
                ParentNetworkIdToReceive = targetObjectId,
                ComponentNetworkIdToReceive = targetData.targetComponentId,
                TriggerCondition = targetData.sendTrigger,
                Message = targetData.message,
                SyncObjectTags = targetData.broadcastTags,
            };

            LogHelper.LogWarning($"[{GetType().Name}] OnSendMessage {JsonConvert.SerializeObject(msg)}", gameObject);

            parentObjectEventController.SendMessage(msg);
        }

        /// <summary>
        /// Empty payloads stop here, so inbound handling only runs when there is a message.
        /// </summary>
        public void HandleReceivedMessage(string triggerName, string msg)
        {
            if (string.IsNullOrEmpty(msg))
            {
                return;
            }
      
            OnHandleReceivedMessage(triggerName, msg);
        }

        /// <summary>
        /// Only "OnEventStart" and "OnEventStop" subscribe a sender, and any other name registers
        /// nothing. Each lambda captures its own targetData, so several registrations send to
        /// several targets.
        /// </summary>
        public void RegisterEventTriggerCallBack(string eventToSendMsg, Data.Target targetData)
        {
            LogHelper.LogWarning("RegisterEventTriggerCallBack [SendMessage] " + targetData.targetObjectId, gameObject);

            switch (eventToSendMsg)
            {
                case "OnEventStart" :
                    OnStartComponent += () => SendEventMessageToTarget(targetData);
                    break;
                case "OnEventStop":
                    OnStopComponent += () => SendEventMessageToTarget(targetData);
                    break;
            }

            OnHandleNonAreaTrigger(eventToSendMsg, targetData);
        }

        protected void OnHandleNonAreaTrigger(string eventToSendMsg, Data.Target targetData)
        {
        }

        /// <summary>
        /// The command is either one of the three literal trigger names or is mapped through the
        /// inbound configuration. An unmatched command yields an empty string and matches no case.
        /// </summary>
        public void HandleBasicCommandTrigger(string msgMessage)
        {
            var triggerAction = _msgEventHandler.GetTriggerActionByMsgCommand(msgMessage);
            switch (triggerAction)
            {
                case "OnTriggerStart":
                    LogHelper.Log("Action Start \n " + msgMessage);
                    ChildComponentBase.StartComponent();
                    break;

                case "OnTriggerStop":
                    LogHelper.Log("Action Stop \n " + msgMessage);
                    ChildComponentBase.StopComponent();
                    break;
                
                case "OnTriggerReset":
                    LogHelper.Log("Action Reset \n " + msgMessage);
                    ChildComponentBase.ResetComponentToDefault();
                    break;
            }
        }

        /// <summary>
        /// The payload always reaches OnTriggerDefaultInBoundCommand first. Then the first inbound
        /// rule whose messages contain triggerName decides whether the start or stop action also
        /// gets it; reset has no action here.
        /// </summary>
        protected void OnHandleReceivedMessage(string triggerName, string msg)
        {
            LogHelper.LogWarning("[" + GetType().Name + "] OnReceivedMessage:" + triggerName + ", message: " + msg, gameObject);
            
            if (!string.IsNullOrEmpty(msg))
            {
                ChildComponentBase.OnTriggerDefaultInBoundCommand(msg);
            }
           
                
            
            if (Equals(MessageHandler, null) || Equals(MessageHandler.EventMessageConfigs, null))
            {
                return;
            }

            // ParentObjectEventController calls HandleBasicCommandTrigger just before this, so a
            // rule mapped to OnTriggerStart runs both StartComponent and the start action with the
            // message.
            var receivedTriggerHandle = MessageHandler.EventMessageConfigs.inboundMessagesHandler.FirstOrDefault(
                item => item.messages.Contains(triggerName));

            if (Equals(receivedTriggerHandle, null))
            {
                return;
            }

            var handler = receivedTriggerHandle.handler;
           
            switch (handler)
            {
                case "OnTriggerStart":
                    ChildComponentBase.OnTriggerComponentStartActionWithMessage(msg);
                    break;
                case "OnTriggerStop":
                    ChildComponentBase.OnTriggerComponentStopActionWithMessage(msg);
                    break;
                case "OnTriggerReset":
                    break;
            }
        }
    }
}
