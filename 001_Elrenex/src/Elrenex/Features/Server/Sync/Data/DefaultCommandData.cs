using System;
using System.Collections.Generic;

namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>The messages that play or stop one resource of a component.</summary>
    [Serializable]
    public class DefaultCommandData
    {
        public string ResourceName;
        public List<string> InPlayMessages = new List<string>();
        public List<string> InStopMessages = new List<string>();
    }
}
