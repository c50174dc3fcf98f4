namespace Elrenex.Shared.Datas
{
    /// <summary>A sound (music track) of the media library, as the API lists it.</summary>
    public class Sound
    {
        public string id;
        public string name;
    }
}
