/*
 * Applies synced local position, Euler rotation and scale to a transform the caller passes in; the
 * start, stop and reset hooks only log a warning naming the class.
 */
using Elrenex.Core.Log;
using Elrenex.Features.Server.Sync.Data;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    public class TransformComponentController : ChildComponentControllerBase
    {
        /// <summary>
        /// Writes to the given parent transform, not to this component's own, and replaces all
        /// three local values together.
        /// </summary>
        public void SetTransformData(Transform parent, TransformSyncData transformSyncData)
        {
            parent.localPosition = transformSyncData.position;
            parent.localEulerAngles = transformSyncData.rotation;
            parent.localScale = transformSyncData.scale;
        }
        
        protected override void OnStartComponent()
        {
            LogHelper.LogWarning($"OnStartComponent {GetType().Name}", this.gameObject);
        }

        protected override void OnStopComponent()
        {
            LogHelper.LogWarning($"OnStopComponent {GetType().Name}", this.gameObject);
        }
        
        protected override void OnResetComponentToDefault()
        {
            LogHelper.LogWarning($"OnResetComponentToDefault {GetType().Name}", this.gameObject);
        }
    }
}
