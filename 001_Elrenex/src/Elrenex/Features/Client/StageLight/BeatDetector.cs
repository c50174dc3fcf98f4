namespace Elrenex.Features.Client.StageLight
{
    /// <summary>The current beat level of the playing music, 0 (silent) to 1 (peak).</summary>
    public class BeatDetector
    {
        public float Intensity { get; set; }
    }
}
