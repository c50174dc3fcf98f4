namespace StagelightEntitySystemRefactor
{
    /// <summary>A layout component's type as the layout JSON numbers it (0 beam, 1 shader); None marks anything else.</summary>
    public enum StageLightComponentType : byte
    {
        Beam = 0,
        Shader = 1,
        None = 255
    }
}
