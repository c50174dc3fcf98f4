namespace Elrenex.Service.Avatar.Types
{
    /// <summary>One version of an avatar: its model and thumbnail.</summary>
    public class VersionResponse
    {
        public string id;
        public string version;
        public string prefabUrl;
        public string thumbnailUrl;
    }
}
