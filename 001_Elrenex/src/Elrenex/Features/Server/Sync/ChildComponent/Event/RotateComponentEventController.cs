/*
 * Rotate variant with no members of its own; all routing is inherited.
 */
using Elrenex.Features.Server.Sync.Data;
using Elrenex.Features.Server.Sync.ChildComponent;

namespace Elrenex.Features.Server.Sync.ChildComponent.Event
{
    public class RotateComponentEventController : ChildComponentEventControllerBase
    {
    }
}
