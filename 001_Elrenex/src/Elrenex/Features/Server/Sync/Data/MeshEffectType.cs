namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>The mesh effects a "MeshEffect" component can show (prefabs "Effect1".."Effect10" in Resources).</summary>
    public enum MeshEffectType
    {
        ME_EFFECT1,
        ME_EFFECT2,
        ME_EFFECT3,
        ME_EFFECT4,
        ME_EFFECT5,
        ME_EFFECT6,
        ME_EFFECT7,
        ME_EFFECT8,
        ME_EFFECT9,
        ME_EFFECT10
    }
}
