/*
 * Keeps an animation child component in step across the network through Fusion. On the
 * state-authority peer, OnComponentsLoaded reads the component's raw JSON, hands it to the
 * controller as the default trigger command, and seeds the networked clip name, loop flag, speed
 * and on state from it. Every peer then waits for the parent's visual through WithVisual, binds it
 * to the controller and plays the current networked clip. Later changes go from the networked
 * values straight to AnimationComponentController.
 */
using System;
using Fusion;
using Newtonsoft.Json;
using Elrenex.Features.Server.Sync.Data;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    public partial class AnimationComponentNetworkSync : ChildComponentNetworkBase
    {
        private AnimationComponentController _animationComponentController;
        public override ChildComponentControllerBase ChildComponentController { get; set; }
        
        protected override void AwakeOverride()
        {
            _animationComponentController = GetComponent<AnimationComponentController>();
            ChildComponentController = _animationComponentController;
        }
        
        public override void OnComponentsLoaded()
        {
            // Only the peer with state authority writes the networked defaults; the other peers
            // get them by replication, so they skip this block and only bind the visual.
            if (HasStateAuthority && ComponentRawData != null)
            {
                AnimationComponentSyncData defaultData =
                    JsonConvert.DeserializeObject<AnimationComponentSyncData>(ComponentRawData.ToString());
                
                _animationComponentController.SetDefaultTriggerCommand(ComponentRawData);
                
                
                // The controller works out the default clip from the clip list, and that clip's
                // loop flag, speed and name become the networked values.
                AnimationSyncData animationData = _animationComponentController.GetDefaultAnimationSyncData(defaultData.animationClips);
                SyncedIsLoop = animationData.isLoop;
                SyncedSpeed = animationData.speed;
                SyncedClipName = animationData.name;
                IsOn = defaultData.isOn;
            }

            // Binding the visual first and then calling OnChangeAnimation plays whatever clip is
            // networked by then, including one that changed before the visual loaded.
            WithVisual(visual =>
            {
                _animationComponentController.SetVisual(visual);
                OnChangeAnimation();
            });
        }

        public void OnChangeAnimation()
        {
            // A change before the visual is there is played once the visual arrives.
            if (ParentSyncObjectController.GetVisualComponent() != null)
                _animationComponentController.RunAnimation(SyncedClipName.ToString(), SyncedIsLoop, SyncedSpeed);
        }

        protected override void OnIsOnChanged()
        {
            // Status is set before OnIsOnChanged so the controller reacts to the new value.
            _animationComponentController.Status = IsOn;
            _animationComponentController.OnIsOnChanged();
        }
        
        [ContextMenu("Action Start")]
        private void OnActionStart() => _animationComponentController.RunCurrentAnimation();
        
        [ContextMenu("Action Stop")]
        private void OnActionStop() => _animationComponentController.StopCurrentAnimation();
        
        [ContextMenu("Trigger Reset")]
        protected virtual void OnHandleTriggerComponentResetToDefaultAction()
        {
            // Reset means switched on, whatever the JSON default for isOn was.
            IsOn = true;
            _animationComponentController.OnIsOnChanged();
        }
    }
}
