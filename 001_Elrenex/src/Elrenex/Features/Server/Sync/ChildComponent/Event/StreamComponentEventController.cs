/*
 * Stream variant without members; message handling comes from ChildComponentEventControllerBase.
 */
using Elrenex.Features.Server.Sync.ChildComponent;
using UnityEngine;
using UnityEngine.PlayerLoop;

namespace Elrenex.Features.Server.Sync.ChildComponent.Event
{
    public class StreamComponentEventController : ChildComponentEventControllerBase
    {
    }
}
