/*
 * Camera variant with no members of its own; behaviour is inherited.
 */
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent.Event
{
    public class CameraComponentEventController : ChildComponentEventControllerBase
    {

    }
}
