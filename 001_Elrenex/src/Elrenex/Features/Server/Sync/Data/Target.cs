using System;
using System.Collections.Generic;

namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>One outbound message of a component: where it goes, what it says and when it is sent.</summary>
    [Serializable]
    public class Target
    {
        public EventMsgTargetType broadcastType;
        public string targetObjectId;
        public string targetComponentId;
        public string sendTrigger;
        public string message;
        public List<string> broadcastTags = new List<string>();
        public float broadcastRange;
    }
}
