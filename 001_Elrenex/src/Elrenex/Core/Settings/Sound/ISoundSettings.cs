using Elrenex.Shared.Datas;

namespace Elrenex.Core.Settings.Sound
{
    /// <summary>
    /// A sound to play from a downloaded resource.
    /// </summary>
    public interface ISoundSettings
    {
        ResourceData Resource { get; }
        float Volume { get; }
        bool Loop { get; }
        float PitchVariation { get; }
    }
}
