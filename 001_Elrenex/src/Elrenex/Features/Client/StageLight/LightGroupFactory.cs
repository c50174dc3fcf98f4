namespace Elrenex.Features.Client.StageLight
{
    /// <summary>
    /// Holds the stage-light groups of the current venue: the beat controller that registered
    /// itself. Cleanup forgets it when the venue is torn down.
    /// </summary>
    public class LightGroupFactory
    {
        public static LightGroupFactory Instance { get; } = new LightGroupFactory();

        public AdvancedBeatController AdvancedBeatController { get; set; }

        public void Cleanup()
        {
            AdvancedBeatController = null;
        }
    }
}
