/*
 * Connects one networked object's mesh effect to a local MeshEffectComponentController. When
 * components load, the state authority parses the effect settings from the component's raw JSON
 * and writes them into the networked properties. Other peers rebuild the same settings from the
 * networked values they received. Both then pass those settings to the controller, together with
 * the mesh and renderer details of the parent object. A later change to `_meshEffectTypeChange`
 * makes every peer rebuild the effect from `MeshEffectType`. Editor context-menu items drive the
 * on/off state, reset the settings and switch between test effect names.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Fusion;
using Newtonsoft.Json;
using Elrenex.Common.Data;
using Elrenex.Core.GameState;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Features.Client.Managers;
using Elrenex.Features.Server.Sync;
using Elrenex.Features.Server.Sync.ChildComponent;
using Elrenex.Features.Server.Sync.Data;
using Elrenex.Shared.VContainer;
using System;
using UnityEngine.Serialization;
using UnityEngine;
using VContainer.Unity;
using VContainer;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    public class MeshEffectComponentNetworkSync : ChildComponentNetworkBase
    {
        /// <summary>
        /// These four networked values hold the effect settings. SetSyncDataDefault writes them,
        /// and non-authority peers read them back in OnComponentsLoaded.
        /// </summary>
        [Networked]
        public NetworkString<_32> MeshEffectType { get; set; }

        [Networked]
        public Color AttributeValueColor { get; set; }

        [Networked]
        public float AttributeValueIntensity { get; set; }

        [Networked]
        public Vector2 ScaleEffect { get; set; }

        /// <summary>
        /// Fusion calls OnChangeMeshEffectByType when it sees this value change at render time. The
        /// test context-menu methods write this property.
        /// </summary>
        [Networked, OnChangedRender(nameof(OnChangeMeshEffectByType))]
        public NetworkString<_32> _meshEffectTypeChange { get; set; }

        MeshEffectComponentController _meshEffectComponentController;

        /// <summary>
        /// Holds the settings used at load and for a later reset to default. It comes from the JSON
        /// on the authority and from the networked properties on other peers.
        /// </summary>
        private MeshEffectComponentSyncData _syncData { get; set; }
        public override ChildComponentControllerBase ChildComponentController { get; set; }

        protected override void AwakeOverride()
        {
            _meshEffectComponentController = GetComponent<MeshEffectComponentController>();
            ChildComponentController = _meshEffectComponentController;
        }

        public override void OnComponentsLoaded()
        {
            // Only the authority reads ComponentRawData. Other peers take the state the authority
            // has already replicated, so both end up with the same settings.
            if (HasStateAuthority)
            {
                if (ComponentRawData is not null)
                {
                    _syncData = JsonConvert.DeserializeObject<MeshEffectComponentSyncData>(ComponentRawData.ToString());
                    // IsOn is taken from the JSON and stays separate from the effect fields.
                    // SetSyncDataDefault does not write it.
                    IsOn = _syncData.isOn;
                }
            }
            else
            {
                // A proxy builds its settings from the current networked values, so it matches
                // what the authority wrote.
                _syncData = new MeshEffectComponentSyncData
                {
                    isOn = IsOn,
                    scaleEffect = ScaleEffect,
                    attributeValueColor = AttributeValueColor,
                    attributeValueIntensity = AttributeValueIntensity,
                    meshEffectType = MeshEffectType,
                };
            }

            // This runs on both branches. On the authority it publishes the parsed settings. On a
            // proxy it writes back the values that were just read.
            SetSyncDataDefault(_syncData);

            var data = _syncData;
            // The parent's mesh flags and renderers are read once here. Later changes on the
            // parent are not passed to the controller through this method.
            bool isContainMesh = ParentSyncObjectController.IsContainMesh;
            bool isContainSkinnedMesh = ParentSyncObjectController.IsContainSkinnedMesh;
            bool isContainGOSkinnedMesh = ParentSyncObjectController.IsContainGOSkinnedMesh;
            var goSkinnedMeshRenderer = ParentSyncObjectController.GOSkinnedMeshRenderer;
            var visualComponent = ParentSyncObjectController.GetVisualComponent();
            var mesh = ParentSyncObjectController.Mesh;

            _meshEffectComponentController.SetMeshEffectComponentData(data, mesh, isContainMesh, isContainSkinnedMesh, isContainGOSkinnedMesh, goSkinnedMeshRenderer, visualComponent);
        }

        public void SetSyncDataDefault(MeshEffectComponentSyncData data)
        {
            MeshEffectType = data.meshEffectType;
            AttributeValueColor = data.attributeValueColor;
            AttributeValueIntensity = data.attributeValueIntensity;
            ScaleEffect = data.scaleEffect;
        }

        /// <summary>
        /// The steps always run in this order: set up the effect for the skinned-mesh renderer,
        /// restore the base material, then apply the attributes again.
        /// </summary>
        private void OnChangeMeshEffectByType()
        {
            // This reads `MeshEffectType`, not the `_meshEffectTypeChange` value that triggered
            // the callback.
            _meshEffectComponentController.MeshEffectType = MeshEffectType.ToString();

            SetupMeshEffect();
            ResetBaseMaterial();
            OnChangeAttributes();
        }

        private void ResetBaseMaterial()
        {
            _meshEffectComponentController.ResetBaseMaterial();
        }

        protected override void OnIsOnChanged()
        {
            // The controller's Status is set before its handler runs, so the handler sees the new
            // on/off value.
            _meshEffectComponentController.Status = IsOn;
            _meshEffectComponentController.OnIsOnChanged();
        }

        private void OnChangeAttributes()
        {
            _meshEffectComponentController.OnChangeAttributes();
        }

        private void SetupMeshEffect()
        {
            _meshEffectComponentController.SetupMeshEffect(ParentSyncObjectController.IsContainGOSkinnedMesh, ParentSyncObjectController.GOSkinnedMeshRenderer);
        }

        private void UpdateMeshEffectType()
        {
            _meshEffectComponentController.MeshEffectTypeChange = MeshEffectType.ToString();
        }

        private void UpdateScaleEffect()
        {
            // Each update helper copies its networked value onto the controller first and only
            // then calls the matching controller update. The controller therefore always works
            // with the latest value.
            _meshEffectComponentController.ScaleEffect = ScaleEffect;
            _meshEffectComponentController.UpdateScaleEffect();
        }

        private void UpdateColorAttribute()
        {
            _meshEffectComponentController.AttributeValueColor = AttributeValueColor;
            _meshEffectComponentController.UpdateColorAttribute();
        }

        private void UpdateIntensityAttribute()
        {
            _meshEffectComponentController.AttributeValueIntensity = AttributeValueIntensity;
            _meshEffectComponentController.UpdateIntensityAttribute();
        }

        /// <summary>
        /// These editor shortcuts only set IsOn.
        /// </summary>
        [ContextMenu("Action Start")]
        protected void OnStartAction() => IsOn = true;
        [ContextMenu("Action Stop")]
        protected void OnStopAction() => IsOn = false;
        [ContextMenu("Trigger Reset to Default")]
        protected virtual void OnHandleTriggerComponentResetToDefaultAction() => SetSyncDataDefault(_syncData);

        #region Test effect
        /// <summary>
        /// Each test item writes a fixed name into `_meshEffectTypeChange`, which triggers
        /// OnChangeMeshEffectByType. For example, "Effect 3" writes ME_EFFECT3.
        /// </summary>
        [ContextMenu("Effect 1")]
        public void MEF1() => _meshEffectTypeChange = $"ME_EFFECT1";

        [ContextMenu("Effect 2")]
        public void MEF2() => _meshEffectTypeChange = $"ME_EFFECT2";

        [ContextMenu("Effect 3")]
        public void MEF3() => _meshEffectTypeChange = $"ME_EFFECT3";

        [ContextMenu("Effect 4")]
        public void MEF4() => _meshEffectTypeChange = $"ME_EFFECT4";

        [ContextMenu("Effect 5")]
        public void MEF5() => _meshEffectTypeChange = $"ME_EFFECT5";

        [ContextMenu("Effect 6")]
        public void MEF6() => _meshEffectTypeChange = $"ME_EFFECT6";

        [ContextMenu("Effect 7")]
        public void MEF7() => _meshEffectTypeChange = $"ME_EFFECT7";

        [ContextMenu("Effect 8")]
        public void MEF8() => _meshEffectTypeChange = $"ME_EFFECT8";

        [ContextMenu("Effect 9")]
        public void MEF9() => _meshEffectTypeChange = $"ME_EFFECT9";

        [ContextMenu("Effect 10")]
        public void MEF10() => _meshEffectTypeChange = $"ME_EFFECT10";

        [ContextMenu("Effect 11")]
        public void MEF11() => _meshEffectTypeChange = $"ME_EFFECT11";

        [ContextMenu("Effect 12")]
        public void MEF12() => _meshEffectTypeChange = $"ME_EFFECT12";
        #endregion
    }
}
