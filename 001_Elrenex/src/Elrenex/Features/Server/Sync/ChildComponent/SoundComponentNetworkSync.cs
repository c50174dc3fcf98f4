/*
 * Syncs a sound for a networked object: its on/off state, volume, play-on-start flag and sound
 * name. When components load, the authority parses the raw JSON into the networked struct, passes
 * the raw data to the controller as the default trigger command and publishes the on/off state,
 * volume and play-on-start flag. Every other peer passes the replicated struct and the parent's
 * visual component to the controller. The volume, sound-name and on/off handlers return early on
 * the authority, so only non-authority peers pass those changes to the controller for playback.
 */
using Cysharp.Threading.Tasks;
using Fusion;
using Newtonsoft.Json;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Features.Client.Managers;
using Elrenex.Features.Server.Sync;
using Elrenex.Features.Server.Sync.ChildComponent;
using Elrenex.Features.Server.Sync.Data;
using System;
using UnityEngine.Serialization;
using UnityEngine;
using VContainer.Unity;
using VContainer;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    [Injectable(Elrenex.Core.Ioc.Scope.CLIENT_ROOT)]
    public class SoundComponentNetworkSync : ChildComponentNetworkBase
    {
        /// <summary>
        /// The whole struct is replicated so proxies can give it to the controller when they load.
        /// </summary>
        [Networked]
        public SoundComponentSyncData SyncData { get; set; }
        [Networked, OnChangedRender(nameof(OnChangeVolume))]
        public float Volume { get; set; }
        [Networked]
        public NetworkBool IsPlayOnStart { get; set; }
        [Networked, OnChangedRender(nameof(OnChangeSound))]
        public NetworkString<_32> SyncSoundName { get; set; }

        SoundComponentController _soundComponentController;

        public override ChildComponentControllerBase ChildComponentController { get; set; }

        protected override void AwakeOverride()
        {
            _soundComponentController = GetComponent<SoundComponentController>();
            ChildComponentController = _soundComponentController;
        }

        protected override void SpawnedOverride()
        {
        }

        public override void OnComponentsLoaded()
        {
            if (HasStateAuthority)
            {
                if (ComponentRawData is not null)
                {
                    SyncData = JsonConvert.DeserializeObject<SoundComponentSyncData>(ComponentRawData.ToString());
                    _soundComponentController.SetDefaultTriggerCommand(ComponentRawData);

                    SetSyncDataDefault(SyncData);
                }
                // The authority returns here and never calls SetSoundDataDefault. Audio is set up
                // only on other peers.
                return;
            }

            _soundComponentController.SetSoundDataDefault(SyncData, ParentSyncObjectController.GetVisualComponent());
        }

        public void SetSyncDataDefault(SoundComponentSyncData data)
        {
            // IsOn is read from the networked SyncData property, while volume and play-on-start
            // come from the data argument.
            IsOn = SyncData.isOn;
            Volume = data.volume;
            IsPlayOnStart = data.isPlay;
        }

        #region Action Methods

        [ContextMenu("Action Start")]
        private void OnActionStart() => IsOn = true;

        [ContextMenu("Action Stop")]
        private void OnActionStop() => IsOn = false;

        #endregion

        #region OnChange Methods
        private void OnChangeSoundPublic()
        {
        }

        private void OnChangeVolume()
        {
            // The authority skips this. A new volume reaches the controller only on peers without
            // state authority.
            if (HasStateAuthority)
            {
                return;
            }

            _soundComponentController.OnChangeVolume(Volume);
        }

        private void OnChangeSound()
        {
            if (HasStateAuthority)
            {
                return;
            }

            _soundComponentController.OnChangeSound(SyncSoundName.ToString(), true);
        }

        private void OnChangePlayingId()
        {
            _soundComponentController.OnChangePlayingId();
        }

        /// <summary>
        /// The controller's Status is set first, then the same path as an IsOn change runs, so it
        /// is also skipped on the authority.
        /// </summary>
        protected override void OnStatusChanged()
        {
            ChildComponentController.Status = IsOn;
            OnIsOnChanged();
        }

        protected override void OnIsOnChanged()
        {
            if (HasStateAuthority)
            {
                return;
            }

            _soundComponentController.OnIsOnChanged(IsOn);
        }
        #endregion

        [ContextMenu("Trigger Reset Sound")]
        protected virtual void OnHandleTriggerComponentResetToDefaultAction()
        {
        }
    }
}
