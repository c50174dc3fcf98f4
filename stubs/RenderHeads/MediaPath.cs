// Stand-in for RenderHeads AVPro Video's MediaPath: a media location and its kind.
namespace RenderHeads.Media.AVProVideo
{
    public class MediaPath
    {
        public string Path { get; }
        public MediaPathType PathType { get; }

        public MediaPath(string path, MediaPathType pathType)
        {
            Path = path;
            PathType = pathType;
        }
    }
}
