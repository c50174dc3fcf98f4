/// <summary>
/// Update categories with explicit integers, DEFAULT being zero and LOW four.
/// </summary>
public enum UpdateType
{
    DEFAULT = 0,
    PARALLELIZED = 1,
    HIGH = 2,
    NORMAL = 3,
    LOW = 4
}
