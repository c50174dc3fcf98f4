using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Elrenex._App.Core._Shared.WORLD_PLAYLIST.Scripts;
using Elrenex._App.Core.UI.RENLELOR.NetworkMusicPlayer.PlayMusicTimeSync;
using Elrenex.Backend;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Features.Client.Runner;
using Elrenex.Shared.Config.Network;
using Elrenex.Shared.Datas;
using Elrenex.Shared.Utils;
using Fusion;
using UnityEngine;
using VContainer;
using Xunit;

namespace Elrenex.Tests.M
{
    public sealed class WorldMusicTests
    {
        private const string Data = @"{
  ""playlists"": { ""w-venue"": [ { ""playlist_id"": ""pl-1"", ""name"": ""Night Set"", ""songs"": [
    { ""id"": ""song-1"", ""name"": ""Opening"", ""resource_key"": ""song-1"",
      ""metadata"": { ""custom"": { ""artStyle"": [ ""techno"" ] } },
      ""artifacts"": { ""optimized"": { ""resource_key"": ""song-1"", ""technical_specs"": { ""duration"": 120, ""format"": ""ogg"" } } } },
    { ""id"": ""song-2"", ""name"": ""Closing"", ""resource_key"": ""song-2"",
      ""artifacts"": { ""optimized"": { ""resource_key"": ""song-2"", ""technical_specs"": { ""duration"": 90, ""format"": ""ogg"" } } } } ] } ] }
}";

        private static async Task Frames(Func<bool> until, int max = 300)
        {
            for (var i = 0; i < max && !until(); i++)
            {
                EngineLoop.Tick(0.02f);
                await Task.Delay(5);
            }
            Assert.True(until());
        }

        // J103: after joining a world its playlists come from the backend; a song played through the
        // room's NetworkAudioManager reaches the listeners and the local player, and a song whose
        // audio the backend cannot give pauses the room.
        [Fact]
        public async Task PlaylistIsLoadedAndASongIsPlayedAndPausedForTheRoom()
        {
            EngineLoop.Reset();
            var folder = Directory.CreateTempSubdirectory("elrenex-m-music-").FullName;
            File.WriteAllText(Path.Combine(folder, "data.json"), Data);
            var backend = BackendServer.Start(0, Path.Combine(folder, "data.json"), folder);
            EnvExt.BackendUrl = backend.BaseUrl;
            var builder = new ContainerBuilder();
            builder.Register<ElrenexApi>(_ => new ElrenexApi(new Config { Env = Env.Dev, ApiKey = "api-key", SecretKey = "secret", ClientId = "client", TokenStorageMode = TokenStorageMode.PlayerPrefs }), Lifetime.Singleton);
            builder.RegisterInstance(ScriptableObject.CreateInstance<ElrenexNetworkConfig>());
            var container = builder.Build();

            List<WorldPlayListData> loaded = null;
            TracksData played = null;
            var playingWhenPlayed = false;
            var paused = 0;
            NetworkAudioManager audio = null;
            Action<List<WorldPlayListData>> onLoaded = list => loaded = list;
            Action<TracksData> onPlayed = track => { played ??= track; playingWhenPlayed |= audio != null && audio.IsPlaying; };
            Action onPaused = () => paused++;
            PlaylistDataStorage.OnPlayListLoaded += onLoaded;
            NetworkAudioManager.OnSongPlayed += onPlayed;
            NetworkAudioManager.OnSongPaused += onPaused;
            try
            {
                var storageObject = new GameObject("PlaylistDataStorage");
                storageObject.SetActive(false);
                var storage = storageObject.AddComponent<PlaylistDataStorage>();
                storageObject.AddComponent<PlaylistTimelineStorage>();
                container.Inject(storage);
                storageObject.SetActive(true);

                JoinWorldRequester.OnSendJoinWorldSuccess?.Invoke("w-venue");
                await Frames(() => loaded != null);
                Assert.Equal(new[] { "song-1", "song-2" }, storage.WorldPlayList[0].songs.ConvertAll(s => s.id));
                Assert.Equal(120f, storage.WorldPlayList[0].songs[0].Duration);
                Assert.NotNull(storage.MusicPlayer);

                var runner = new GameObject("Runner").AddComponent<NetworkRunner>();
                await runner.StartGame(new StartGameArgs { GameMode = GameMode.Single, SessionName = "music-" + Guid.NewGuid() });
                var prefab = new GameObject("NetworkAudioManager");
                prefab.AddComponent<NetworkObject>();
                prefab.AddComponent<NetworkAudioManager>();
                audio = runner.Spawn(prefab, onBeforeSpawned: (_, o) => o.GetComponent<NetworkAudioManager>().InitWorldPlayLists(storage.WorldPlayList))
                    .GetComponent<NetworkAudioManager>();

                audio.PlaySong("");
                audio.PlaySong("song-1");
                await Frames(() => played != null);
                Assert.Equal("song-1", played.songId);
                Assert.Equal("techno", played.genreName);
                Assert.True(playingWhenPlayed);
                Assert.Equal("song-1", audio.CurrentSongId.ToString());
                Assert.Equal("song-1", storage.MusicPlayer.CurrentSongId);

                // The data holds no audio resource for the song, so its download fails and the
                // room's playback is paused for everyone.
                await Frames(() => paused > 0);
                Assert.False(audio.IsPlaying);
                Assert.Equal("song-1", audio.CurrentSongId.ToString());
            }
            finally
            {
                PlaylistDataStorage.OnPlayListLoaded -= onLoaded;
                NetworkAudioManager.OnSongPlayed -= onPlayed;
                NetworkAudioManager.OnSongPaused -= onPaused;
                await backend.DisposeAsync();
            }
        }
    }
}
