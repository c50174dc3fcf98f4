/*
 * Holds the playlists of the current world and drives their playback and downloads. When
 * JoinWorldRequester reports a successful join, it fetches that world's playlists and rebuilds a
 * WorldMusicPlayer and a WorldPlayListDownloader as child objects. It then raises OnPlayListLoaded
 * and starts the audio and timeline downloads. Joining the user home clears the list and destroys
 * both children. AddNewSong inserts one song into the in-memory playlists and starts its downloads
 * without a refetch. GetPublicPlayListDataByWorld replaces the list from the public endpoint
 * without rebuilding the children. VContainer must have injected the API and the network config
 * before any fetch.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Elrenex._App.Core.Shared.USER_HOME.Scripts;
using Elrenex.Core.API;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Features.Client.Runner;
using Elrenex.Shared.Config.Network;
using Elrenex.Shared.Datas;
using UnityEngine;
using VContainer;

namespace Elrenex._App.Core._Shared.WORLD_PLAYLIST.Scripts
{
    public class PlaylistDataStorage : MonoBehaviour
    {
        [Inject] private ElrenexApi _elrenexApi;
        public ElrenexApi ElrenexApi => _elrenexApi;
        [Inject] private ElrenexNetworkConfig _elrenexNetworkConfig;
        /// <summary>
        /// Built on each read: a persistentDataPath of P gives P/Downloads/PlayLists with the
        /// platform's separator. No file is touched here.
        /// </summary>
        public string SavePath
        {
            get
            {
                return System.IO.Path.Combine(
                    Application.persistentDataPath,
                    "Downloads",
                    "PlayLists"
                );
            }
        }
        /// <summary>
        /// Serialized so it shows in the inspector. The fetch paths replace this reference with a
        /// new list, while AddNewSong changes it in place.
        /// </summary>
        [SerializeField] private List<WorldPlayListData> _worldPlayList = new();
        public List<WorldPlayListData> WorldPlayList => _worldPlayList;
        
        public WorldPlayListDownloader Downloader;
        public WorldMusicPlayer MusicPlayer;
        public PlaylistTimelineStorage PlaylistTimelineStorage;

        private void Awake()
        {
            // Taken from this GameObject. If absent it stays null, and the null checks below skip
            // timeline downloads.
            PlaylistTimelineStorage = GetComponent<PlaylistTimelineStorage>();
        }

        private void OnEnable()
        {
            // Static events outlive this component, so each subscription is removed in OnDisable
            // to stop callbacks on a disabled or destroyed storage.
            JoinWorldRequester.OnSendJoinWorldSuccess += LoadDataPlayListByWorld;
            UserHomeLoader.OnJoinUserHome += ClearOldDataOnJoinUserHome;
        }

        private void OnDisable()
        {
            JoinWorldRequester.OnSendJoinWorldSuccess -= LoadDataPlayListByWorld;
            UserHomeLoader.OnJoinUserHome -= ClearOldDataOnJoinUserHome;
        }

        private void ClearOldDataOnJoinUserHome() => ClearOldData(true);

        /// <summary>
        /// Static, so listeners need no reference to this storage. It is raised with the whole list
        /// after each fetch and after each song AddNewSong appends.
        /// </summary>
        public static Action<List<WorldPlayListData>> OnPlayListLoaded;
        public static Action<string, float> OnTimelineDataLoaded; 
        [ContextMenu("TestPlaylist")]
        private void TestListPlayer()
        {
            // Runs the join-world load path with a fixed world id from the inspector context menu.
            LoadDataPlayListByWorld("2066471814082596864");
        }

        public async System.Threading.Tasks.Task<List<WorldPlayListData>> GetPublicPlayListDataByWorld(string worldId)
        {
            // Sets the default X-Unity token on the shared WorldPlayListRequest helper before
            // calling the public endpoint.
            WebRequestHelper webRequest = _elrenexApi.WorldPlayListRequest;
            webRequest.SetXUnityToken(_elrenexNetworkConfig.ApiHelperConfig.Default_X_unity_token);
            string response = await webRequest.GetAsync($"/vr/public/world/{worldId}/playlists");
            ApiResponse<List<WorldPlayListData>> data = JsonConvert.DeserializeObject<ApiResponse<List<WorldPlayListData>>>(response);
            // A null body, or a response without Data, becomes an empty list. Unlike
            // LoadDataPlayListByWorld, this does not rebuild the children or start any download.
            _worldPlayList = data?.Data ?? new List<WorldPlayListData>();
            OnPlayListLoaded?.Invoke(_worldPlayList);
            return _worldPlayList;
        }
        /// <summary>
        /// An async void handler for the join event. Nothing awaits it, so the event returns before
        /// the playlists arrive.
        /// </summary>
        private async void LoadDataPlayListByWorld(string worldId)
        {
            // Emptied first so that anything reading during the request sees no playlists from the
            // previous world.
            _worldPlayList.Clear();
            
        	string response = await _elrenexApi.WorldPlayListRequest.GetAsync($"/vrworlds/{worldId}/playlists"); 
            ApiResponse<List<WorldPlayListData>> data = JsonConvert.DeserializeObject<ApiResponse<List<WorldPlayListData>>>(response);
            _worldPlayList = data?.Data ?? new List<WorldPlayListData>();
            
            // Must come before OnPlayListLoaded so listeners already find the new MusicPlayer and
            // Downloader. It must also come before StartDownloadingPlaylist, which skips the audio
            // download when Downloader is null.
            InitMusicPlayerAndDownloader();
            
            OnPlayListLoaded?.Invoke(_worldPlayList);
            StartDownloadingPlaylist();
        }

        private void InitMusicPlayerAndDownloader()
        {
            // Passing false keeps the list just fetched; true would wipe it before the new player
            // receives it.
            ClearOldData(false);
            
            GameObject musicPlayerGO = new GameObject("WorldMusicPlayer");
            GameObject downloaderGO = new GameObject("Downloader");
            
            // Both children sit under this transform and are destroyed with it. Old children
            // passed to Destroy linger until the end of the frame, so old and new objects briefly
            // coexist.
            musicPlayerGO.transform.SetParent(transform);
            downloaderGO.transform.SetParent(transform);
            
            Downloader = downloaderGO.AddComponent<WorldPlayListDownloader>();
            MusicPlayer = musicPlayerGO.AddComponent<WorldMusicPlayer>();
            // The player gets the playlists and the downloader, and the downloader gets the API
            // client, all before any listener is told.
            MusicPlayer.SetPlayListData(_worldPlayList);
            Downloader.elrenexApi = ElrenexApi;
            
            MusicPlayer.WorldPlayListDownloader = Downloader;
        }

        /// <summary>
        /// Cleanup Downloader and MusicPlayer
        /// DO NOT CALL THIS AFTER JOINING WORLD, THIS WILL DESTROY THE NEW DETECT DATA
        /// </summary>
        public void ClearOldData(bool isClearList = true)
        {
            if (isClearList) _worldPlayList.Clear();
            // Unity's overloaded null check treats an already destroyed child as null, so repeated
            // calls skip children that are gone. The fields are cleared at once, even though
            // Destroy takes effect at the end of the frame.
            if (Downloader != null)
            {
                Destroy(Downloader.gameObject);
                Downloader = null;
            }

            if (MusicPlayer != null)
            {
                Destroy(MusicPlayer.gameObject);      
                MusicPlayer = null;            
            }

        }

        private void StartDownloadingPlaylist()
        {
            // A null or empty list starts nothing. Otherwise the same list goes to both the audio
            // downloader and the timeline storage.
            if (_worldPlayList == null || _worldPlayList.Count == 0) return;

            if (Downloader != null)
                Downloader.ProcessDownloadPlayList(_worldPlayList);

            if (PlaylistTimelineStorage != null)
                PlaylistTimelineStorage.ProcessDownloadPlayList(_worldPlayList);

        }

        /// <summary>
        /// Append a song (and its timeline) freshly added, so it can be played
        /// without re-fetching the whole playlist from the backend first.
        ///
        /// Target routing:
        ///  - If <paramref name="playlistId"/> is provided, the WorldPlayListData whose
        ///    playlist_id matches is used.
        ///  - Else, the first playlist in <see cref="_worldPlayList"/> is used (legacy default).
        ///  - Else (and still no match), a new WorldPlayListData is created using
        ///    playlist_id = <paramref name="playlistId"/> ?? song.id.
        ///
        /// Returns the playlist_id the song actually landed in (or null if rejected).
        /// </summary>
        public string AddNewSong(SongData song, string playlistId = null)
        {
            // A song without an id is rejected with null, because the id is the key for
            // deduplication and for both downloads.
            if (song == null || string.IsNullOrEmpty(song.id))
            {
                Debug.LogWarning("[PlaylistDataStorage] AddNewSong: song is null or has no id. Skip.");
                return null;
            }

            Debug.Log($"[PlaylistDataStorage] AddNewSong ▶ id={song.id}, name='{song.name}', resourceKey={song.resource_key}, " +
                      $"requestedPlaylistId={(string.IsNullOrEmpty(playlistId) ? "<null>" : playlistId)}, " +
                      $"existingPlaylists={(_worldPlayList != null ? _worldPlayList.Count : 0)}");

            WorldPlayListData target = null;

            // 1) Prefer explicit playlist_id match
            if (!string.IsNullOrEmpty(playlistId))
            {
                // A requested id that matches nothing does not fall back to the first playlist.
                // Step 3 creates a playlist with that id instead.
                target = _worldPlayList?.Find(p => p != null && p.playlist_id == playlistId);
                if (target == null)
                {
                    Debug.LogWarning($"[PlaylistDataStorage] AddNewSong: requested playlistId={playlistId} not found, will create a new playlist.");
                }
                else
                {
                    Debug.Log($"[PlaylistDataStorage] AddNewSong: matched requested playlist '{target.name}' ({target.playlist_id}).");
                }
            }
            // 2) Otherwise fall back to first playlist (preserves old behavior)
            else if (_worldPlayList != null && _worldPlayList.Count > 0)
            {
                target = _worldPlayList[0];
                Debug.Log($"[PlaylistDataStorage] AddNewSong: defaulting to first playlist '{target.name}' ({target.playlist_id}).");
            }

            // 3) Still no target → bootstrap a new playlist for the world
            if (target == null)
            {
                if (_worldPlayList == null) _worldPlayList = new List<WorldPlayListData>();
                // With no playlistId and no playlists, song "x" creates a playlist named "Live"
                // with id "x". With an unmatched playlistId "p", the new playlist's id is "p".
                target = new WorldPlayListData
                {
                    playlist_id = string.IsNullOrEmpty(playlistId) ? song.id : playlistId,
                    name = "Live",
                    songs = new List<SongData>()
                };
                _worldPlayList.Add(target);
                Debug.Log($"[PlaylistDataStorage] AddNewSong: created new playlist '{target.name}' ({target.playlist_id}).");
            }

            if (target.songs == null)
            {
                target.songs = new List<SongData>();
            }

            // Duplicates are checked only inside the target playlist. A repeat returns the same id
            // without downloading again or raising OnPlayListLoaded. The same song can still be
            // added to a different playlist.
            if (target.songs.Exists(s => s != null && s.id == song.id))
            {
                Debug.Log($"[PlaylistDataStorage] AddNewSong: song {song.id} already in playlist {target.playlist_id} (songs={target.songs.Count}). Skip (dedup).");
                return target.playlist_id;
            }

            target.songs.Add(song);
            Debug.Log($"[PlaylistDataStorage] AddNewSong: appended song {song.id} to playlist {target.playlist_id}. " +
                      $"playlist songs now={target.songs.Count}, duration={song.Duration:0.00}s.");

            // 4) Pre-download audio file + timeline (same paths the regular
            //    StartDownloadingPlaylist flow uses, but for just this one song).
            if (Downloader != null)
            {
                Debug.Log($"[PlaylistDataStorage] AddNewSong: kick audio download for {song.id}.");
                // The audio downloader receives only the song id, while the timeline storage also
                // needs the playlist id.
                Downloader.SelectSong(song.id);
            }
            else
            {
                Debug.LogWarning($"[PlaylistDataStorage] AddNewSong: Downloader is null, audio for {song.id} will NOT pre-download.");
            }

            if (PlaylistTimelineStorage != null)
            {
                Debug.Log($"[PlaylistDataStorage] AddNewSong: kick timeline download for {song.id}.");
                PlaylistTimelineStorage.SelectSong(target.playlist_id, song.id);
            }
            else
            {
                Debug.LogWarning($"[PlaylistDataStorage] AddNewSong: PlaylistTimelineStorage is null, timeline for {song.id} will NOT pre-download.");
            }

            Debug.Log($"[PlaylistDataStorage] AddNewSong ✔ done. Invoking OnPlayListLoaded (playlists={_worldPlayList.Count}).");
            // Raised after the append and after both downloads were started, so listeners see the
            // new song in the list.
            OnPlayListLoaded?.Invoke(_worldPlayList);

            return target.playlist_id;
        }

    }
}
