/*
 * Holds the replicated trigger and gravity flags; Fusion runs the named On...Changed handler at
 * render time after either value changes.
 */
using Fusion;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    public partial class CollisionComponentNetworkSync
    {
        [Networked, OnChangedRender(nameof(OnIsTriggerChanged))] public NetworkBool IsTrigger { get; set; }
        [Networked, OnChangedRender(nameof(OnIsGravityChanged))] public NetworkBool IsGravity { get; set; }
    }
}
