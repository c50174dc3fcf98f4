/*
 * Holds the music state of a room as Fusion networked properties: a fixed-capacity list of
 * downloadable music entries, plus the current music id, volume and status. On clients without
 * state authority, Spawned runs ClientSetup, which plays the current state once. After that,
 * Render uses a change detector to replay it whenever MusicId, Volume or Status changes. Each
 * replay builds a MusicInfor and passes it to the player sound controller. That controller is
 * looked up only when a RoomSettingsController exists among the parents, so without one nothing is
 * played.
 */
using Fusion;
using System.Collections.Generic;
using Elrenex.Core.Download;
using Elrenex.Core.Ioc;
using Elrenex.Features.Server.Sync;
using Elrenex.Features.Server.Sync.ChildComponent;
using Elrenex.Shared.Datas;
using Elrenex.Shared.Network.Player.Sound;
using Elrenex.Shared.VContainer;
using UnityEngine;
using VContainer;

namespace Elrenex.Shared.Media
{
    [Injectable(Scope.IN_GAME)]
    public class MusicsManager : NetworkBehaviour
    {
        /// <summary>
        /// Holds at most 10 entries; AddMusicData writes by index and stores only the sounds that
        /// fit that capacity.
        /// </summary>
        [Networked, Capacity(10), UnitySerializeField]
        public NetworkArray<MusicInfoDataDownload> ListMusics => default;

        [Networked] public NetworkString<_32> MusicId { get; set; }
        [Networked] public float Volume { get; set; }

        [Networked] public NetworkString<_32> Status { get; set; }

        ChangeDetector _changes;
        [Inject] private IDownloadManager _downloadManager;
         private NetPlayerSoundController _playerSoundController;

        public override void Spawned()
        {
            // The detector must exist before Render runs, because Render reads it on every frame.
            _changes = GetChangeDetector(ChangeDetector.Source.SimulationState);            
            // Without a RoomSettingsController in the parents, _playerSoundController stays null,
            // and OnChangedRender then does nothing.
            if(GetComponentInParent<RoomSettingsController>()!=null) {
               
                _playerSoundController=InGameLifeTimeScope.Instance.InGamePresenter.GetManager<PlayerRemoteController>().PlayerSoundController;
            }
            if (!HasStateAuthority) {
                Core.Log.LogHelper.Log("[MusicsController] Spawned");
                this.ClientSetup();
            }
        }

        /// <summary>
        /// If Object is null, playback waits until every download has finished; otherwise the
        /// current state is played right away. Because the method is async void, its exceptions do
        /// not reach the caller.
        /// </summary>
        private async void  ClientSetup() {
            if(Object==null) {
                await _downloadManager.WaitForAllDownloadsToComplete();
                OnReceiverActionDownloadFinished(true);
            } else {
                OnChangedRender();
            }
        }

        private void OnReceiverActionDownloadFinished(bool obj)
        {
           Core.Log.LogHelper.Log("[MusicsController] OnReceiverActionDownloadFinished");
            OnChangedRender();
        }

        public override void Render()
        {
            foreach (var change in _changes.DetectChanges(this, out var previousBuffer, out var currentBuffer))
            {
                switch (change)
                {
                    // Changes to the music list are detected but cause no playback.
                    case nameof(ListMusics):
                        break;
                    case nameof(MusicId):
                        OnChangedRender();
                        break;
                    case nameof(Volume):
                        OnChangedRender();
                        break;
                    case nameof(Status):
                        OnChangedRender();
                        break;
                }
            }
        }

        private void OnChangedRender()
        {
             if(!object.Equals(_playerSoundController,null)){
                    // An empty MusicId means no track is selected, so nothing is sent.
                    if(string.IsNullOrEmpty(MusicId.ToString())) {
                        return;
                    }
                    // The action id is always "MUSIC", and the networked Status is passed as the
                    // action type.
                    Core.Fusion.Player.Info.MusicInfor musicInfor=new Core.Fusion.Player.Info.MusicInfor() {
                    actionId=$"MUSIC",
                    actionType=Status,
                    resourcesId=MusicId,
                    volume=Volume
                };
                _playerSoundController.OnReceivedMessage(musicInfor);
            }
        }

        [ContextMenu("OnReceivedMessage")]
        public void AddMusicData(List<Sound> musics)
        {
            // Capped by both lengths: 12 sounds write indexes 0 to 9, while 3 sounds write indexes
            // 0 to 2 and leave indexes 3 to 9 holding whatever they held before.
            for (int index = 0; index < musics.Count && index < ListMusics.Length; index++)
            {
                MusicInfoDataDownload infoMusic = new MusicInfoDataDownload
                {
                    id = musics[index].id,
                    resourceName = musics[index].name,
                    isIndividual=true
                };
                ListMusics.Set(index, infoMusic);
            }
        }

        private void OnListMusicsChanged()
        {
        }
    }
}
