namespace Elrenex._App.Core.ElrenexApiSdk.StreamingApiSdk
{
    /// <summary>A streaming service answer: success, message and the stream's links.</summary>
    public class StreamResponse
    {
        public bool success;
        public string message;
        public StreamLinks data;
    }
}
