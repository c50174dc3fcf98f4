/*
 * Plays, pauses and stops music for a player in response to MusicInfor messages, keeping one child
 * AudioSource per action id. The first message for an id creates a child GameObject with an
 * AudioSource, loads its clip from MediaResourcesManager by resources id and applies the action.
 * Later messages reuse that source, replacing its clip and volume first. Every applied source is
 * handed to SpectrumManager. When this peer has input authority, Spawned registers the component
 * with PlayerRemoteController.
 */
using Fusion;
using Elrenex.Core.Fusion.Player.Info;
using Elrenex.Core.Ioc;
using Elrenex.Features.Client.Managers;
using Elrenex.Features.Server.Sync;
using Elrenex.Shared.Manager;
using Elrenex.Shared.Media;
using Elrenex.Shared.VContainer;
using MusicInfor = Elrenex.Core.Fusion.Player.Info.MusicInfor;
using System;
using System.Collections.Generic;
using Elrenex.Core.Log;
using UnityEngine;

namespace Elrenex.Shared.Network.Player.Sound
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class NetPlayerSoundController : NetworkBehaviour
    {
        private InGamePresenter _inGamePresenter => InGameLifeTimeScope.Instance.InGamePresenter;
        /// <summary>
        /// Keyed by actionId as a string; an entry lives until a STOP removes it and destroys its
        /// GameObject.
        /// </summary>
        private readonly Dictionary<string,AudioSource> _audioSources = new Dictionary<string,AudioSource>();
        
        public override void Spawned()
        {
            base.Spawned();  
            if (HasInputAuthority)
            {
                _inGamePresenter.GetManager<PlayerRemoteController>().PlayerSoundController = this;
            }      
        }
        public void OnReceivedMessage(MusicInfor musicInfor)
        {
            if (!_audioSources.ContainsKey(musicInfor.actionId.ToString()))
            {              
                GameObject go = new GameObject(((string)musicInfor.actionId));
                AudioSource audioSource =go.AddComponent<AudioSource>();
                audioSource.clip = _inGamePresenter.GetManager<MediaResourcesManager>().GetMusicInforById(musicInfor.resourcesId.ToString()).audioClip;
                audioSource.volume = musicInfor.volume;

                // Parented with worldPositionStays false, so the child sits at its local origin
                // under this player.
                go.transform.SetParent(transform,false);
                _audioSources.Add(musicInfor.actionId.ToString(), audioSource);
                
                // The entry is registered before Action runs, so a STOP can remove it again in the
                // same call.
                Action(((string)musicInfor.actionType), audioSource, musicInfor.actionId.ToString());
                _inGamePresenter.GetManager<SpectrumManager>().SetAudioSource(audioSource);
            }
            else
            {
                // An existing source gets the new clip and volume before the action, so PAUSE and
                // STOP messages change them too.
                AudioClip clip = _inGamePresenter.GetManager<MediaResourcesManager>().GetMusicInforById(musicInfor.resourcesId.ToString()).audioClip;
                _audioSources[musicInfor.actionId.ToString()].clip = clip;
                _audioSources[musicInfor.actionId.ToString()].volume = musicInfor.volume;
                
                AudioSource existingSource = _audioSources[musicInfor.actionId.ToString()];
                Action(((string)musicInfor.actionType), existingSource, musicInfor.actionId.ToString());
                _inGamePresenter.GetManager<SpectrumManager>().SetAudioSource(existingSource);
            }
            
        }
        void Action(string actionType, AudioSource audioSource, string actionId)
        {
            try
            {
                // Upper-casing makes the match case-insensitive, so "play" parses to PLAY. An
                // unknown name makes Enum.Parse throw; the catch logs it and the message has no
                // effect.
                switch (Enum.Parse<ActionType>(actionType.ToUpper()))
                {
                    case ActionType.PLAY:
                        // A repeated PLAY leaves a running source untouched instead of restarting
                        // it.
                        if (!audioSource.isPlaying)
                        {
                            audioSource.Play();
                        }
                        break;
                    case ActionType.PAUSE:
                        audioSource.Pause();
                        break;
                    case ActionType.STOP:
                        // Removing the key lets the next message with the same id create a fresh
                        // source.
                        _audioSources.Remove(actionId);
                        Destroy(audioSource.gameObject);
                        break;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex.ToString());
            }
           
        }
        /// <summary>
        /// Editor menu helpers send PLAY and then STOP for ids "1" and "2", covering both the
        /// create and the reuse paths of OnReceivedMessage.
        /// </summary>
        [ContextMenu("Add sound")]
        public void TestAddSound()
        {
            MusicInfor musicInfor = new MusicInfor
            {
                actionType = "PLAY",
                actionId = "1",
                resourcesId = "BCW6pv6uOZ",
                volume = 0.5f,
            };

            OnReceivedMessage(musicInfor);
        }
        [ContextMenu("Stop sound 1")]
        public void TestStopSound1()
        {
            MusicInfor musicInfor = new MusicInfor
            {
                actionType = "STOP",
                actionId = "1",
                resourcesId = "BCW6pv6uOZ",
                volume = 0.8f,
            };

            OnReceivedMessage(musicInfor);
        }
        [ContextMenu("Add sound 2")]
        public void TestAddSound2()
        {
            MusicInfor musicInfor = new MusicInfor
            {
                actionType = "PLAY",
                actionId = "2",
                resourcesId = "Qx1WJQ5Xu4",
                volume = 0.8f,
            };

            OnReceivedMessage(musicInfor);
        }
        [ContextMenu("Stop sound 2")]
        public void TestStopSound2()
        {
            MusicInfor musicInfor = new MusicInfor
            {
                actionType = "STOP",
                actionId = "2",
                resourcesId = "Qx1WJQ5Xu4",
                volume = 0.8f,
            };

            OnReceivedMessage(musicInfor);
        }
    }
}
