/*
 * Reads a component's JSON message configuration and wires it to the sibling
 * ChildComponentEventControllerBase. Each outbound rule with the Trigger broadcast type gets a
 * child AreaTriggerDetector sphere whose enter or exit events send messages to tagged objects in
 * the area. Every other broadcast type is handed to RegisterEventTriggerCallBack, which sends on
 * component start or stop. Inbound rules are kept so that received messages can be mapped to
 * OnTriggerStart, OnTriggerStop or OnTriggerReset.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Elrenex.Core.Log;
using Elrenex.Features.Server.Sync.ChildComponent;
using Elrenex.Features.Server.Sync.Data;
using Elrenex.Features.Sync.Event;
using Elrenex.Shared.Network.Player;
using Elrenex.Shared.VContainer;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent.Event
{
    public class MessageEventHandler : MonoBehaviour
    {
        /// <summary>
        /// Serialized holder for both rule lists, filled by SetData.
        /// </summary>
        [SerializeField] private EventMessageHandler eventMessageHandler = new EventMessageHandler();

        public Data.EventMessageHandler EventMessageConfigs => eventMessageHandler;
        private ChildComponentEventControllerBase _childComponentEventControllerBase;

        private void Awake()
        {
            // Expects the controller on this same GameObject. When the handler is added through
            // SetEventMsgData, this runs during AddComponent, before SetData.
            _childComponentEventControllerBase = GetComponent<ChildComponentEventControllerBase>();
        }

        public void SetData(JObject componentData)
        {
            // Both the "outboundMessageHandler" and "inboundMessageHandler" objects must be
            // present, because their "records" arrays are read from them directly; an absent or
            // empty records array leaves that list unchanged.
            var resultMsg = componentData.Value<JObject>("outboundMessageHandler");
            var triggerMsg = componentData.Value<JObject>("inboundMessageHandler");
            var outBoundMessageHandlers = resultMsg.Value<JArray>("records");
            var inBoundMessageHandler = triggerMsg.Value<JArray>("records");
            
            if (inBoundMessageHandler != null && inBoundMessageHandler.Count > 0)
            {
                eventMessageHandler.inboundMessagesHandler =
                    JsonConvert.DeserializeObject<List<InboundMessageHandler>>(inBoundMessageHandler.ToString());
            }

            if (outBoundMessageHandlers != null && outBoundMessageHandlers.Count > 0)
            {
                eventMessageHandler.outboundMessagesHandler =
                    JsonConvert.DeserializeObject<List<OutboundMessageHandler>>(outBoundMessageHandlers.ToString());
            }

            // Outbound wiring happens once, right after both lists are parsed.
            HandleEvents();
        }

        private void HandleEvents()
        {
            foreach (var outboundMessageHandler in eventMessageHandler.outboundMessagesHandler)
            {
                HandleEvent(outboundMessageHandler.sendTrigger, outboundMessageHandler);
            }
        }

        private void HandleEvent(string triggerType, OutboundMessageHandler outboundMessageHandler)
        {
            foreach (var messagesHandler in outboundMessageHandler.messages)
            {
                // Every rule gets a sphere scaled by its broadcastRange, but only the Trigger case
                // uses it.
                var shape = new Shape()
                {
                    shapeType = "SPHERE",
                    scale = messagesHandler.broadcastRange,
                };

                switch (messagesHandler.broadcastType)
                {
                    case EventMsgTargetType.Trigger:
                        var areaTriggerDetector =
                            new GameObject($"AreaTriggerDetector {messagesHandler.message}");
                        // Parenting without keeping world values and then zeroing position and
                        // rotation centres the detector on this object.
                        areaTriggerDetector.transform.SetParent(transform, false);
                        areaTriggerDetector.transform.localPosition = Vector3.zero;
                        areaTriggerDetector.transform.localRotation = Quaternion.identity;
                        var triggerEventComponent = areaTriggerDetector.AddComponent<AreaTriggerDetector>();
                        // The shape name "SPHERE" must match an AreaTriggerType member, or
                        // Enum.Parse throws.
                        triggerEventComponent.SetupTrigger(new AreaTriggerData
                        {
                            Type = System.Enum.Parse<AreaTriggerType>(shape.shapeType.ToUpper()),
                            ShapeScale = shape.scale
                        }, messagesHandler);

                        // The send trigger is matched by case-insensitive substring.
                        // "OnEventStart" subscribes to area enter, "OnEventStop" to area exit, and
                        // a name containing neither sends nothing.
                        if (!string.IsNullOrEmpty(triggerType))
                        {
                            if (triggerType.ToLower().Contains("start"))
                            {
                                triggerEventComponent.OnTriggerAreaEnter += OnTriggerArea;
                            }

                            if (triggerType.ToLower().Contains("stop"))
                            {
                                triggerEventComponent.OnTriggerAreaExit += OnTriggerArea;
                            }
                        }
                        break;

                    // Non-area rules go through the controller, where only the OnEventStart and
                    // OnEventStop names register a sender.
                    case EventMsgTargetType.Target:
                    case EventMsgTargetType.Player:
                        _childComponentEventControllerBase.RegisterEventTriggerCallBack(outboundMessageHandler.sendTrigger,
                            messagesHandler);
                        break;
                    default:
                        _childComponentEventControllerBase.RegisterEventTriggerCallBack(outboundMessageHandler.sendTrigger,
                            messagesHandler);
                        break;
                }
            }
        }

        /// <summary>
        /// Filters detected objects by the rule's tags, then addresses each message to that
        /// object's own id so SendMessage handles it there. No TriggerCondition is set, so the
        /// receiver uses the message text as the trigger name.
        /// </summary>
        private void OnTriggerArea(ParentObjectEventController[] parentSyncObjects,
            Data.Target messagesHandler)
        {
            foreach (var parentObjectEventController in parentSyncObjects)
            {
                if (parentObjectEventController == null)
                {
                    continue;
                }

                if (!parentObjectEventController.IsTagsMeetCondition(messagesHandler.broadcastTags))
                {
                    continue;
                }

                var msg = new EventMessageData()
                {
                    ParentNetworkIdToReceive = parentObjectEventController.ObjectId,
                    ComponentNetworkIdToReceive  = messagesHandler.targetComponentId,
                    Message = messagesHandler.message,
                };
                
                LogHelper.LogWarning(JsonConvert.SerializeObject(msg));
                parentObjectEventController.SendMessage(msg);
            }

        }

        /// <summary>
        /// Literal command names pass through unchanged. Otherwise the first inbound rule listing
        /// the trimmed message returns its handler; e.g. messages ["open"] with handler
        /// "OnTriggerStart" turn " open " into "OnTriggerStart". No match returns an empty string.
        /// </summary>
        public string GetTriggerActionByMsgCommand(string msg)
        {
            if (string.Equals(msg, "OnTriggerStart") || string.Equals(msg, "OnTriggerStop") || string.Equals(msg, "OnTriggerReset"))
            {
                return msg;
            }
            
            foreach (var messageHandler in eventMessageHandler.inboundMessagesHandler)
            {
                if (messageHandler.messages.Contains(msg.Trim()))
                {
                    return messageHandler.handler;
                }
            }

            return string.Empty;
        }
    }
}
