/*
 * Light-beam variant that adds nothing to the inherited event routing.
 */
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent.Event
{
    public class LightBeamComponentEventController : ChildComponentEventControllerBase
    {
    }
}
