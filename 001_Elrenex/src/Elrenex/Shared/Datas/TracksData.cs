using System;

namespace Elrenex.Shared.Datas
{
    /// <summary>
    /// A song as the room's music player shows it: ids, names, genre and its resource.
    /// </summary>
    [Serializable]
    public class TracksData
    {
        public string songId;
        public string songName;
        public string artistName;
        public string fileName;
        public string genreName;
        public ResourceData resource;
    }
}
