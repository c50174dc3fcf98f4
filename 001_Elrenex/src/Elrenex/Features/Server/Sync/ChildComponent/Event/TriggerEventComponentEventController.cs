/*
 * Trigger-event variant that adds nothing to the base class's message routing.
 */
using Elrenex.Features.Server.Sync.ChildComponent;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent.Event
{
    public class TriggerEventComponentEventController : ChildComponentEventControllerBase
    {
    }
}
