/*
 * Light variant with no members; all message handling is inherited.
 */
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent.Event
{
    public class LightComponentEventController : ChildComponentEventControllerBase
    {

    }
}
