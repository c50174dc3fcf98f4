/*
 * Shape kinds for an area trigger: sphere, box or custom shape.
 */
namespace Elrenex.Features.Server.Sync.ChildComponent
{
    public enum AreaTriggerType
    {
        SPHERE,
        BOX,
        CUSTOM_SHAPE
    }
}
