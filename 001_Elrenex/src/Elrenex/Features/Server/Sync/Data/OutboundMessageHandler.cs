using System;
using System.Collections.Generic;

namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>The messages a component sends when its event (sendTrigger: OnEventStart/OnEventStop) happens.</summary>
    [Serializable]
    public class OutboundMessageHandler
    {
        public string sendTrigger;
        public List<Target> messages = new List<Target>();
    }
}
