/*
 * Serializable pair of inbound and outbound message lists. Both are created empty rather than
 * null, so callers can add to them at once.
 */
using System;
using System.Collections.Generic;

namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>A component's inbound and outbound message records.</summary>
    [Serializable]
    public class EventMessageHandler
    {
        public List<InboundMessageHandler> inboundMessagesHandler = new List<InboundMessageHandler>();
        public List<OutboundMessageHandler> outboundMessagesHandler = new List<OutboundMessageHandler>();
    }
}
