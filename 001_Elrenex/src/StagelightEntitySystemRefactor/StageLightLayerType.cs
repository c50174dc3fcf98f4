namespace StagelightEntitySystemRefactor
{
    public enum StageLightLayerType : byte
    {
        None,
        Structure,
        Kinetic,
        Background
    }
}
