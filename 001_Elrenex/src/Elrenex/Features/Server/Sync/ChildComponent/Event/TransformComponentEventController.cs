/*
 * Transform variant with no members; every event behaviour is inherited.
 */
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent.Event
{
    public class TransformComponentEventController : ChildComponentEventControllerBase
    {

    }
}
