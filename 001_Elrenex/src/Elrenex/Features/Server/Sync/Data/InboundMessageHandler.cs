using System;
using System.Collections.Generic;

namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>A component's reaction to incoming messages: which messages run which handler (OnTriggerStart/Stop/Reset).</summary>
    [Serializable]
    public class InboundMessageHandler
    {
        public List<string> messages = new List<string>();
        public string handler;
    }
}
