/*
 * Adds no members and takes all event routing from ChildComponentEventControllerBase.
 */
using Elrenex.Features.Server.Sync.ChildComponent;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent.Event
{
    public class AnimationComponentEventController : ChildComponentEventControllerBase
    {
    }
}
