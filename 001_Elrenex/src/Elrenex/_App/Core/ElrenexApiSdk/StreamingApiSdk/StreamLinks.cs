namespace Elrenex._App.Core.ElrenexApiSdk.StreamingApiSdk
{
    /// <summary>Where a stream can be watched: an HLS URL, and the WebRTC details (an object with "url").</summary>
    public class StreamLinks
    {
        public string hls;
        public object webRtc;
    }
}
