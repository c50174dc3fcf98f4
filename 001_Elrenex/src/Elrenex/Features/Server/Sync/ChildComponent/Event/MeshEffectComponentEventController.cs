/*
 * Mesh-effect variant that adds nothing to ChildComponentEventControllerBase's routing.
 */
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent.Event
{
    public class MeshEffectComponentEventController : ChildComponentEventControllerBase
    {

    }
}
