/*
 * Follows a world's playlists from the backend to the client and to the server. The client part
 * seeds the fixture's backend store before joining. It then checks PlaylistDataStorage, the music
 * UI rows and the failed song downloads, and that reopening the list with a track selected logs no
 * exception. The server part starts its own BackendServer from a data file, starts a server
 * session and builds a NetworkAudioManager from the world's public playlists. It then watches the
 * manager's static played and paused events while it plays and pauses a song.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Elrenex._App.Core._Shared.WORLD_PLAYLIST.Scripts;
using Elrenex._App.Core.UI.RENLELOR.NetworkMusicPlayer.PlayMusicTimeSync;
using Elrenex._App.Core.UI.RENLELOR.NetworkMusicPlayer.PlayMusicTimeSync.UI;
using Elrenex.Backend;
using Elrenex.Shared.Datas;
using Elrenex.Shared.Utils;
using Elrenex.Tests.C;
using Elrenex.Tests.U;
using Elrenex.Tests.V;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Elrenex.Tests.M
{
    [Collection("U")]
    public sealed class WorldMusicTests
    {
        /// <summary>
        /// One playlist, pl-1, with two songs in order. song-1 is 120 s long and carries artStyle
        /// "techno"; song-2 is 90 s long with no metadata. The same text feeds both backends.
        /// </summary>
        private const string Playlists = @"[ { ""playlist_id"": ""pl-1"", ""name"": ""Night Set"", ""songs"": [
    { ""id"": ""song-1"", ""name"": ""Opening"", ""resource_key"": ""song-1"",
      ""metadata"": { ""custom"": { ""artStyle"": [ ""techno"" ] } },
      ""artifacts"": { ""optimized"": { ""resource_key"": ""song-1"", ""technical_specs"": { ""duration"": 120, ""format"": ""ogg"" } } } },
    { ""id"": ""song-2"", ""name"": ""Closing"", ""resource_key"": ""song-2"",
      ""artifacts"": { ""optimized"": { ""resource_key"": ""song-2"", ""technical_specs"": { ""duration"": 90, ""format"": ""ogg"" } } } } ] } ]";

        /// <summary>
        /// Ticks the engine loop by 0.02 s and yields 5 ms of real time per step, up to max steps,
        /// so networked and async work can finish. The test fails if the condition still does not
        /// hold.
        /// </summary>
        private static async Task Frames(Func<bool> until, int max = 300)
        {
            for (var i = 0; i < max && !until(); i++)
            {
                EngineLoop.Tick(0.02f);
                await Task.Delay(5);
            }
            Assert.True(until());
        }

        // J103: joining a world loads its playlists from the backend into the client's storage, which starts caching
        // the songs (the data holds no audio, so each download fails, also one whose file the backend does not find,
        // which leaves no file behind) and the in-game music UI lists a row per song;
        // a track selected in it is scrolled to when the list opens again; on the server the spawner's audio manager
        // plays a song for the room and pauses it for everyone.
        [Fact]
        public async Task PlaylistIsLoadedAndASongIsPlayedAndPausedForTheRoom()
        {
            InGameFixture.Play(ui =>
            {
                var storage = UiFixture.Shown<PlaylistDataStorage>();
                ui.Until(() => storage.WorldPlayList.Count > 0 && storage.MusicPlayer != null, 10, "playlists loaded");
                Assert.Equal(new[] { "song-1", "song-2" }, storage.WorldPlayList[0].songs.ConvertAll(s => s.id));
                // The 120 comes from song-1's artifacts.optimized.technical_specs.duration.
                Assert.Equal(120f, storage.WorldPlayList[0].songs[0].Duration);

                var music = UiFixture.Shown<UINetworkAudioController>();
                var rows = UiFixture.Field<Dictionary<string, UITracksItemController>>(music, "_dicTrackItemsBySongId");
                Assert.Equal(new[] { "song-1", "song-2" }, new List<string>(rows.Keys));
                ui.Until(() => storage.Downloader.GetStatusForSong("song-1") == DownloadStatus.Failed, 10, "song download tried");
                ui.Until(() => storage.Downloader.GetStatusForSong("song-2") == DownloadStatus.Failed, 10, "song file download failed");
                // The failed download of song-2 leaves no song-2.ogg under the playlist's folder
                // in SavePath.
                Assert.False(File.Exists(Path.Combine(storage.SavePath, "pl-1", "song-2.ogg")));

                var errors = new List<string>();
                // Collects Exception-level log messages raised while the selection and reopening
                // run. The handler is removed in finally, so it never outlives this block.
                Application.LogCallback log = (condition, stack, type) => { if (type == LogType.Exception) errors.Add(condition); };
                Application.logMessageReceived += log;
                try
                {
                    rows["song-2"].GetComponent<UnityEngine.UI.Toggle>().isOn = true;
                    // Deactivating and reactivating the music UI reopens the list, which is when
                    // the selected song-2 row is scrolled to.
                    music.gameObject.SetActive(false);
                    music.gameObject.SetActive(true);
                    ui.Frames(5);
                }
                finally { Application.logMessageReceived -= log; }
                Assert.Empty(errors);
            }, beforeJoin: ui =>
            {
                // The store is shared with the running backend, so it is changed under its lock.
                // song-2 gets a resource record whose file the backend does not have.
                lock (ui.Backend.Store.Lock)
                {
                    ui.Backend.Store.Playlists["w-venue"] = JsonNode.Parse(Playlists);
                    ui.Backend.Store.Resources.Add(new JsonObject { ["key"] = "song-2", ["version"] = "1", ["fileName"] = "song-2.ogg" });
                }
            });

            var folder = Directory.CreateTempSubdirectory("elrenex-m-music-").FullName;
            File.WriteAllText(Path.Combine(folder, "data.json"), @"{ ""playlists"": { ""w-venue"": " + Playlists + " } }");
            await using var backend = BackendServer.Start(0, Path.Combine(folder, "data.json"), folder);
            // EnvExt.BackendUrl is static, so the server session started next talks to this
            // backend.
            EnvExt.BackendUrl = backend.BaseUrl;
            using var server = await ServerSession.Start("w-venue_1");
            TracksData played = null;
            var paused = 0;
            // played keeps only the first track reported. For the song-1 checks to hold, the call
            // with an empty id below must not report a track.
            Action<TracksData> onPlayed = track => played ??= track;
            Action onPaused = () => paused++;
            NetworkAudioManager.OnSongPlayed += onPlayed;
            NetworkAudioManager.OnSongPaused += onPaused;
            try
            {
                // As ServerRunner does once the session runs: the world's public playlists, then the audio manager.
                var load = Object.FindAnyObjectByType<PlaylistDataStorage>().GetPublicPlayListDataByWorld("w-venue");
                await Frames(() => load.IsCompleted);
                server.Spawner.SpawnNetworkAudioManager(await load);
                var audio = Object.FindAnyObjectByType<NetworkAudioManager>();

                audio.PlaySong("");
                audio.PlaySong("song-1");
                await Frames(() => played != null);
                Assert.Equal("song-1", played.songId);
                // The genre name comes from the artStyle in song-1's custom metadata.
                Assert.Equal("techno", played.genreName);
                Assert.True(audio.IsPlaying);
                Assert.Equal("song-1", audio.CurrentSongId.ToString());

                audio.PauseCurrentSong();
                await Frames(() => paused > 0);
                Assert.False(audio.IsPlaying);
                Assert.Equal("song-1", audio.CurrentSongId.ToString());
            }
            finally
            {
                // The events are static, so they are unhooked even when an assertion fails,
                // keeping these handlers out of later tests.
                NetworkAudioManager.OnSongPlayed -= onPlayed;
                NetworkAudioManager.OnSongPaused -= onPaused;
            }
        }
    }
}
