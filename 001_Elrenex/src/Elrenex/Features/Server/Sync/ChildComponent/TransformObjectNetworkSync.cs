/*
 * Sets the parent object's transform from one networked struct. On spawn, the authority parses the
 * struct from the raw JSON. Fusion's render-time change callback then passes it to the controller,
 * together with the parent transform, on each peer that sees the change.
 */
using Newtonsoft.Json;
using Elrenex.Core.Log;
using Elrenex.Features.Server.Sync.ChildComponent;
using Elrenex.Features.Server.Sync.Data;
using UnityEngine.Serialization;
using UnityEngine;
using Fusion;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    public class TransformObjectNetworkSync : ChildComponentNetworkBase
    {
        [Networked, OnChangedRender(nameof(OnChangeTransformData))]
        public TransformSyncData TransformSyncData { get; set; }

        TransformComponentController _transformComponentController;
        protected override void OnIsOnChanged() { }
        public override ChildComponentControllerBase ChildComponentController { get; set; }

        protected override void AwakeOverride()
        {
            _transformComponentController = GetComponent<TransformComponentController>();
            ChildComponentController = _transformComponentController;
        }

        protected override void SpawnedOverride()
        {
            if (HasStateAuthority)
            {
                // Only the authority writes this value. Other peers receive it through
                // replication.
                TransformSyncData = JsonConvert.DeserializeObject<TransformSyncData>(ComponentRawData.ToString());
            }
        }

        public void OnChangeTransformData()
        {
            // The parent transform is used, not the transform of this component's own object.
            Transform visualComponent = ParentSyncObjectController.transform;
            _transformComponentController.SetTransformData(visualComponent, TransformSyncData);
        }

        public override void OnComponentsLoaded()
        {

        }

        protected virtual void OnHandleTriggerComponentResetToDefaultAction()
        {
        }
    }
}
