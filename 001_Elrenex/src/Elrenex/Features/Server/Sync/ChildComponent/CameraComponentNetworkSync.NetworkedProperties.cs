/*
 * Declares the camera offset and lens values that Fusion replicates, each wired to its own change
 * handler that runs on render. It also holds SyncData, which has no Networked attribute and so is
 * local to each peer.
 */
using Elrenex.Features.Server.Sync.Data;
using Fusion;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    public partial class CameraComponentNetworkSync
    {
        /// <summary>The settings read from the component JSON.</summary>
        private CameraComponentSyncData SyncData { get; set; }

        /// <summary>
        /// Position and rotation offsets are replicated separately, so a change to one calls only
        /// its own handler.
        /// </summary>
        [Networked, OnChangedRender(nameof(OnChangePosition))] public Vector3 OffsetPosition { get; set; }
        [Networked, OnChangedRender(nameof(OnChangeRotation))] public Vector3 OffsetRotation { get; set; }
        [Networked, OnChangedRender(nameof(OnChangeCameraNear))] public float Near { get; set; }
        [Networked, OnChangedRender(nameof(OnChangeCameraFar))] public float Far { get; set; }
        [Networked, OnChangedRender(nameof(OnChangeCameraFieldOfView))] public float FieldOfView { get; set; }
    }
}
