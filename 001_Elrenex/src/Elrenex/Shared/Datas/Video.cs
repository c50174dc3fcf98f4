namespace Elrenex.Shared.Datas
{
    /// <summary>A video of the media library, as the API lists it.</summary>
    public class Video
    {
        public string id;
        public string name;
    }
}
