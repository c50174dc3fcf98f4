namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>
    /// How a "Movement" component moves (the layout JSON holds the number). The shape movers are read under their
    /// path names by the movement controller and under their shape names by ShapeSpaceMovementFollower.
    /// </summary>
    public enum MovementType
    {
        FixPoint = 0,
        Circle = 1,
        Cube = 2,
        Rectangle = 3,
        Sphere = Circle,
        Box = Cube,
        Area = Rectangle
    }
}
