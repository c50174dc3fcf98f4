using Fusion;
using UnityEngine;

namespace Elrenex.Features.Server.Sync
{
    public partial class ParentSyncGrabbableObjectController
    {
        /// <summary>The root's scale from the layout, moved onto the visual and the collider meshes.</summary>
        [Networked] private Vector3 _localScale { get; set; }
    }
}
