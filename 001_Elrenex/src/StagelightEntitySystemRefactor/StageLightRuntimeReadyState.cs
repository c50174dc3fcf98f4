/*
 * Ordered start-up stages from None to Playing. Values rise in declaration order, so later stages
 * compare greater.
 */
namespace StagelightEntitySystemRefactor
{
    public enum StageLightRuntimeReadyState : byte
    {
        None,
        AudioLoaded,
        TimelineLoaded,
        LayoutAuthoringCreated,
        LayoutBuilt,
        CatalogReady,
        TimelineAuthoringBound,
        ReadyToPlay,
        Playing
    }
}
