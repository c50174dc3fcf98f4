using System;

namespace Elrenex.Shared.Datas
{
    /// <summary>One song of a world playlist as the music player plays it.</summary>
    [Serializable]
    public class TracksData
    {
        public string songId;
        public string songName;
        public string artistName;
        public string genreName;
        /// <summary>The song's resource key.</summary>
        public string fileName;
        public ResourceData resource;
    }
}
