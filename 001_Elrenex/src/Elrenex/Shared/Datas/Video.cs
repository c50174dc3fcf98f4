using System;

namespace Elrenex.Shared.Datas
{
    /// <summary>A video resource of a world as the media lists give it: id and name.</summary>
    [Serializable]
    public class Video
    {
        public string id;
        public string name;
    }
}
