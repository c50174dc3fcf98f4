namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>The band of the music spectrum a level is read from.</summary>
    public enum ModeSpectrum
    {
        low,
        middle,
        high
    }
}
