/// <summary>
/// Names layers by fixed integers, so a cast yields 3, 15 or 19.
/// </summary>
public enum LayerType
{
    PlayerLayer = 3,
    HiddenMeshLayer = 15,
    PlayerNameTag = 19
}
