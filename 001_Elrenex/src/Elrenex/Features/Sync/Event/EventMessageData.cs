/*
 * Serializable event payload: GameEventManager.SendEvent routes it by ParentNetworkIdToReceive to
 * the matching controller's HandleIncomingMessage; the component id, tags, trigger condition and
 * message travel with it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrenex.Features.Sync.Event
{
    /// <summary>
    /// Message for event between object sync to object sync 
    /// </summary>
    [Serializable]
    public class EventMessageData
    {
        public string ParentNetworkIdToReceive; //  receive type  :  send by id | send by tag
        public string ComponentNetworkIdToReceive;
        public List<string> SyncObjectTags = new List<string>();
        public string TriggerCondition;
        public string Message;
    }
}
