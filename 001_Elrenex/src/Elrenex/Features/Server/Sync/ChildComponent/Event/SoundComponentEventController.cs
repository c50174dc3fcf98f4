/*
 * Sound variant that adds nothing to the base event routing.
 */
using Elrenex.Features.Server.Sync.ChildComponent;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent.Event
{
    public class SoundComponentEventController : ChildComponentEventControllerBase
    {

    }
}
