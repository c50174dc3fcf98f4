namespace StagelightEntitySystemRefactor
{
    public enum StageLightComponentType : byte
    {
        None,
        Beam,
        Shader
    }
}
