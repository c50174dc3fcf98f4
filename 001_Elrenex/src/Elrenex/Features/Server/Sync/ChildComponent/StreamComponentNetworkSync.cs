/*
 * Syncs a stream source, given by its type and id, for a networked object. The authority parses
 * the defaults from the raw JSON and publishes the on/off state, source type and source id. Every
 * peer waits for the parent's addressable asset to load. It then passes the networked values at
 * that moment, with the parent's visual component, to the controller. Later changes to the source
 * type, source id or on/off state are sent to the controller one by one.
 */
using Newtonsoft.Json;
using Elrenex.Common.Data.Network;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Features.Client.Managers;
using Elrenex.Features.Server.Sync;
using Elrenex.Features.Server.Sync.ChildComponent;
using Elrenex.Features.Server.Sync.Data;
using UnityEngine.Serialization;
using UnityEngine;
using Elrenex.Shared.VContainer;
using Fusion;
using DG.Tweening;
using Cysharp.Threading.Tasks;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    [Injectable(Scope.IN_GAME)]
    public class StreamComponentNetworkSync : ChildComponentNetworkBase
    {
        [Networked, OnChangedRender(nameof(OnChangedSourceType))]
        public NetworkString<_32> SourceType { get; set; }
        [Networked, OnChangedRender(nameof(OnChangedSourceId))]
        public NetworkString<_32> SourceId { get; set; }

        /// <summary>
        /// This is looked up again through the lifetime scope singleton each time it is read.
        /// </summary>
        protected InGamePresenter _inGamePresenter => InGameLifeTimeScope.Instance.InGamePresenter;

        StreamObjectComponentSyncData _streamObjectDataDefault;

        StreamComponentController _streamComponentController;
        public override ChildComponentControllerBase ChildComponentController { get; set; }

        protected override void AwakeOverride()
        {
            _streamComponentController = GetComponent<StreamComponentController>();
            ChildComponentController = _streamComponentController;
        }

        protected virtual void OnHandleTriggerComponentResetToDefaultAction()
        {
        }

        public override void OnComponentsLoaded()
        {
            if (HasStateAuthority)
            {
                if (ComponentRawData is not null)
                {
                    _streamObjectDataDefault = JsonConvert.DeserializeObject<StreamObjectComponentSyncData>(ComponentRawData.ToString());
                    ResetDefault();
                }
            }

            // Every peer subscribes, including the authority. The controller is set up only after
            // the parent's asset has loaded, not at this point.
            ParentSyncObjectController.OnAddressableLoaded += SetStreamDataDefault;
        }

        private void SetStreamDataDefault(GameObject obj)
        {
            // The data is built from the networked properties, not from the parsed defaults, so
            // proxies and the authority pass the same values.
            _streamComponentController.SetStreamDataDefault(new StreamObjectComponentSyncData
            {
                isOn = IsOn,
                sourceType = SourceType,
                sourceId = SourceId
            }, ParentSyncObjectController.GetVisualComponent());
        }

        private void ResetDefault()
        {
            IsOn = _streamObjectDataDefault.isOn;
            SourceType = _streamObjectDataDefault.sourceType;
            SourceId = _streamObjectDataDefault.sourceId;
        }

        private void AddStreamId()
        {
            string id;
            // The key is the parent scene object's id as a string. If that key is already present,
            // the call does nothing, so each id maps to the first component registered for it.
            id = ParentSyncObjectController.NetworkedSceneObject.id.ToString();
            if (!_inGamePresenter.GetManager<StreamsProjectorManager>().dicStreamObject.ContainsKey(id))
            {
                _inGamePresenter.GetManager<StreamsProjectorManager>().dicStreamObject.Add(id, this);
            }
        }

        /// <summary>
        /// Changes to the on/off state, source type and source id each go to their own controller
        /// method, without rebuilding the full data.
        /// </summary>
        protected override void OnIsOnChanged()
        {
            _streamComponentController.OnIsOnChanged(IsOn);
        }

        #region OnChange Methods
        private void OnChangedSourceType()
        {
            _streamComponentController.OnChangedSourceType(SourceType.ToString());
        }

        private void OnChangedSourceId()
        {
            _streamComponentController.OnChangedSourceId(SourceId.ToString());
        }
        #endregion
    }
}
