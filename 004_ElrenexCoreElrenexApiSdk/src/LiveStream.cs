namespace Elrenex.Core.ElrenexApiSdk
{
    /// <summary>One live stream of a room.</summary>
    public class LiveStream
    {
        public string id;
        public string name;
    }
}
