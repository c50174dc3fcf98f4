using System.Collections.Generic;

namespace Elrenex.Core.ElrenexApiSdk
{
    /// <summary>The live streams of a room, as the streaming service lists them.</summary>
    public class ListStreamResponse
    {
        public bool success;
        public List<LiveStream> liveStreams;
    }
}
