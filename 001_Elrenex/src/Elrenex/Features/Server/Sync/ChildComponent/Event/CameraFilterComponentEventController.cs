/*
 * Adds nothing to ChildComponentEventControllerBase; all message handling is inherited from it.
 */
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent.Event
{
    public class CameraFilterComponentEventController : ChildComponentEventControllerBase
    {
    }
}
