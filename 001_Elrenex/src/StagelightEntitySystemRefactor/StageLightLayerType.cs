namespace StagelightEntitySystemRefactor
{
    /// <summary>A layout layer's type as the layout JSON numbers it (0 background, 1 structure, 2 kinetic); None marks anything else.</summary>
    public enum StageLightLayerType : byte
    {
        Background = 0,
        Structure = 1,
        Kinetic = 2,
        None = 255
    }
}
