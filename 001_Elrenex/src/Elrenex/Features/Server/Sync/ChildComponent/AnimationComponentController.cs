/*
 * Plays and stops clips on a legacy Animation component under a visual, driven by sync data and
 * trigger commands. SetAnimationComponentData stores the visual and the on flag, keeps the named
 * clip entries and takes the entry marked default as the current clip. It then plays or stops
 * through OnIsOnChanged. A play command looks a clip up by name, copies it into the current clip
 * fields and into an AnimationComponentNetworkSync on the same object if one exists, then plays
 * it. A stop command stops playback only when that clip is playing.
 */
using System.Collections.Generic;
using Fusion;
using Newtonsoft.Json.Linq;
using Elrenex.Core.Download;
using Elrenex.Core.Log;
using Elrenex.Features.Server.Sync.Data;
using UnityEngine;
using VContainer;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    public class AnimationComponentController : ChildComponentControllerBase
    {
        [Inject] private IDownloadManager _downloadManager;
        
        /// <summary>
        /// Named clip entries that GetAnimationSyncData searches by name. GetAnimationData replaces
        /// this list, while GetDefaultAnimationSyncData appends to it.
        /// </summary>
        [SerializeField] private List<AnimationSyncData> _animationSyncData = new List<AnimationSyncData>();
        
        private Transform _visual;
        
        /// <summary>
        /// CurrentClipName, IsLoop and AnimationSpeed describe the clip RunCurrentAnimation plays.
        /// They are set from the default entry, from a play command, or by a RunAnimation call that
        /// gets past its early returns.
        /// </summary>
        public string CurrentClipName;
        public bool IsLoop;
        public float AnimationSpeed;
        
        private Animation _animation;

        public void SetVisual(Transform visual)
        {
            _visual = visual;
        }
        
        /// <summary>
        /// The visual and IsOn must be set before SetupComponent, because it ends in OnIsOnChanged,
        /// which reads IsOn and plays on the visual.
        /// </summary>
        public void SetAnimationComponentData(Transform visual, AnimationComponentSyncData animationComponentSyncData)
        {
            _visual = visual;
            IsOn = animationComponentSyncData.isOn;

            SetupComponent(animationComponentSyncData.animationClips);
        }
        
        private void SetupComponent(NetworkArray<AnimationSyncData> animationClips)
        {
            // Filling the current clip fields from the default entry has to happen before
            // OnIsOnChanged, so that a component that is on starts with that clip.
            _animationSyncData = GetAnimationData(animationClips);
            OnIsOnChanged();
        }
        
        [ContextMenu("Play Animation")]
        public void RunCurrentAnimation()
        {
            RunAnimation(CurrentClipName, IsLoop, AnimationSpeed);
        }
        
        public void RunAnimation(string currentClipName, bool isLoop, float speed)
        {
            // When the visual itself has no Animation, the children are searched.
            // playAutomatically is turned off on the one found, so it does not start its own clip
            // alongside the requested one.
            if (!_visual.TryGetComponent(out _animation) && !_animation)
            {
                _animation = _visual.GetComponentInChildren<Animation>();
                if (_animation)
                {
                    _animation.playAutomatically = false;
                }
            }

            if (!_animation)
            {
                LogHelper.LogError($"[AnimationComponentController] Animation component not found on visual or its children", _visual.gameObject);
                return;
            }

            // A call for the clip that is already playing returns here. The clip is not restarted,
            // and the stored fields keep their earlier values even if loop or speed differ.
            if (_animation.IsPlaying(currentClipName))
            {
                return;
            }
            CurrentClipName = currentClipName;
            IsLoop = isLoop;
            AnimationSpeed = speed;
            
            // Wrap mode is set to Loop for looping clips and back to the default otherwise.
            if (isLoop)
            {
                _animation.wrapMode = WrapMode.Loop;
            }
            else
            {
                _animation.wrapMode = WrapMode.Default;
            }

            // Indexing by a name the Animation does not hold returns null, so an unknown clip name
            // is logged and nothing is played.
            AnimationState animationState = _animation[CurrentClipName];
            if (animationState == null)
            {
                LogHelper.LogError($"[AnimationComponentController] Animation clip '{CurrentClipName}' not found", _visual.gameObject);
                return;
            }
            // Speed scales playback of this clip only; for example 0.5 plays it at half rate and 2
            // at double rate.
            animationState.speed = speed;
            
            // Play with no argument plays the Animation's clip, so the requested clip is made that
            // clip first.
            _animation.clip = _animation.GetClip(currentClipName);
            _animation.Play();
        }
        
        [ContextMenu("Stop Animation")]
        public void StopCurrentAnimation()
        {
            // _animation is only looked up inside RunAnimation, so a stop before any play has
            // nothing to act on.
            if (!_animation)
            {
                return;
            }

            _animation.Stop();
        }

        /// <summary>
        /// Maps the on flag to play or stop. It is the single path used by setup, start and stop.
        /// </summary>
        public void OnIsOnChanged()
        {
            if (IsOn)
                RunCurrentAnimation();
            else
                StopCurrentAnimation();
        }
        
        /// <summary>
        /// Entries with an empty name are dropped. If several are marked default, the last one sets
        /// the current clip fields; if none is, the fields keep their values.
        /// </summary>
        private List<AnimationSyncData> GetAnimationData(NetworkArray<AnimationSyncData> animationClips)
        {
            List<AnimationSyncData> animationSyncD = new List<AnimationSyncData>();
            
            foreach (AnimationSyncData animationDataItem in animationClips)
            {
                if (!string.IsNullOrEmpty(animationDataItem.name.ToString()))
                {
                    animationSyncD.Add(animationDataItem);
                    
                    if (animationDataItem.isDefault)
                    {
                        CurrentClipName = animationDataItem.name.ToString();
                        IsLoop = animationDataItem.isLoop;
                        AnimationSpeed = animationDataItem.speed;
                    }
                }
            }
            return animationSyncD;
        }

        /// <summary>
        /// Returns the last default entry, or a blank entry if there is none. It also appends every
        /// named entry to _animationSyncData, so each call adds them again; lookups by name still
        /// return the first match.
        /// </summary>
        public AnimationSyncData GetDefaultAnimationSyncData(NetworkArray<AnimationSyncData> animationClips)
        {
            AnimationSyncData newAnimationSyncData = new AnimationSyncData();
            
            foreach (AnimationSyncData animationDataItem in animationClips)
            {
                if (!string.IsNullOrEmpty(animationDataItem.name.ToString()))
                {
                    _animationSyncData.Add(animationDataItem);
                    
                    if (animationDataItem.isDefault)
                    {
                        newAnimationSyncData = animationDataItem;
                    }
                }
            }
            return newAnimationSyncData;
        }

        public void SetDefaultTriggerCommand(JObject componentRawData)
        {
            SetDefaultTrigger(componentRawData, "name", "animationClips");
        }

        protected override void OnStartComponent()
        {
            LogHelper.LogWarning($"OnStartComponent {GetType().Name}", gameObject);
            
            // Start and stop share this call, so whether the clip plays or stops depends only on
            // IsOn when it runs.
            OnIsOnChanged();
        }

        protected override void OnStopComponent()
        {
            LogHelper.LogWarning($"OnStopComponent {GetType().Name}", gameObject);
            
            OnIsOnChanged();
        }

        /// <summary>
        /// Reset only logs; it does not change the clip or playback.
        /// </summary>
        protected override void OnResetComponentToDefault()
        {
            LogHelper.LogWarning($"OnResetComponentToDefault {GetType().Name}", gameObject);
        }
        
        /// <summary>
        /// Despite the parameter name this is a clip name; an unmatched name yields a blank entry,
        /// so an empty clip name is written to the sync and requested for playback.
        /// </summary>
        protected override void OnTriggerPlayByDefaultCommand(string soundName)
        {
            base.OnTriggerPlayByDefaultCommand(soundName);
            
            AnimationSyncData animationSyncData = GetAnimationSyncData(soundName);
                
            CurrentClipName = animationSyncData.name.ToString();
            AnimationSpeed = animationSyncData.speed;
            IsLoop = animationSyncData.isLoop;
            
            // Writing the clip values into the network sync component before playing lets the same
            // clip be sent on; without that component only local playback happens.
            if(TryGetComponent(out AnimationComponentNetworkSync animationComponentNetworkSync))
            {
                animationComponentNetworkSync.IsOn = true;

                animationComponentNetworkSync.SyncedClipName = CurrentClipName;
                animationComponentNetworkSync.SyncedIsLoop = IsLoop;
                animationComponentNetworkSync.SyncedSpeed = AnimationSpeed;
            }
            
            RunCurrentAnimation();
        }

        protected override void OnTriggerStopByDefaultCommand(string resourceName)
        {
            base.OnTriggerStopByDefaultCommand(resourceName);
            
            // Does nothing unless an Animation was cached by an earlier play; a stop request for a
            // clip that is not playing changes neither the sync flag nor playback.
            if(_animation && _animation.IsPlaying(resourceName))
            {
                if(TryGetComponent(out AnimationComponentNetworkSync animationComponentNetworkSync))
                {
                    animationComponentNetworkSync.IsOn = false;
                }

                _animation.Stop();
            }
        }
        
        /// <summary>
        /// Only the requested name is trimmed, and the comparison is exact and case-sensitive. For
        /// example, " Walk " matches an entry "Walk", but an entry stored as "Walk " is never
        /// matched.
        /// </summary>
        private AnimationSyncData GetAnimationSyncData(string animationClipName)
        {
            foreach (AnimationSyncData animationDataItem in _animationSyncData)
            {
                if (!string.IsNullOrEmpty(animationDataItem.name.ToString())
                    && animationClipName.Trim().Equals(animationDataItem.name.ToString()))
                {
                    return animationDataItem;
                }
            }

            return new AnimationSyncData();
        }
    }
}
