/// <summary>
/// Identifies a grabber's hand; Left and Right cast to 0 and 1.
/// </summary>
public enum GrabberSide
{
    Left = 0,
    Right = 1,
}
