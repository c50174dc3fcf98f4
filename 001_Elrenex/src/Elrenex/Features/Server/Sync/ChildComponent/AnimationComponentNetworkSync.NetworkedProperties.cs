/*
 * Declares the networked clip name, loop flag and speed; Fusion calls OnChangeAnimation on render
 * when any of the three changes.
 */
using Fusion;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    public partial class AnimationComponentNetworkSync
    {
        /// <summary>
        /// NetworkString&lt;_32&gt; caps the replicated clip name at 32 characters.
        /// </summary>
        [Networked, OnChangedRender(nameof(OnChangeAnimation))] public NetworkString<_32> SyncedClipName { get; set; }
        [Networked, OnChangedRender(nameof(OnChangeAnimation))] public NetworkBool SyncedIsLoop { get; set; }
        [Networked, OnChangedRender(nameof(OnChangeAnimation))] public float SyncedSpeed { get; set; }
    }
}
