namespace Elrenex.Service.File
{
    /// <summary>The resources service's reply envelope.</summary>
    public class ResourceUrlResponse
    {
        public bool success;
        public ResourceUrlData data;
    }
}
