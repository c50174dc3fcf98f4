using System;

namespace Elrenex.Shared.Datas
{
    /// <summary>A sound resource of a world as the media lists give it: id and name.</summary>
    [Serializable]
    public class Sound
    {
        public string id;
        public string name;
    }
}
