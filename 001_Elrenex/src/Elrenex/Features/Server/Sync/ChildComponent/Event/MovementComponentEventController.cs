/*
 * Movement variant with no members; routing is fully inherited from the base.
 */
using Elrenex.Features.Server.Sync.ChildComponent;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent.Event
{
    public class MovementComponentEventController : ChildComponentEventControllerBase
    {
    }
}
