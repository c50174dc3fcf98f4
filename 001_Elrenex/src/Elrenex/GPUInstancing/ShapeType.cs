/*
 * Shape kinds from Point at zero to Box at three.
 */
namespace Elrenex.GPUInstancing
{
    public enum ShapeType
    {
        Point = 0,
        Sphere = 1,
        Cone = 2,
        Box = 3
    }
}
