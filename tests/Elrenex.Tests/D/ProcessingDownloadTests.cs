using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elrenex.Core.Addressable;
using Elrenex.Core.Download;
using Elrenex.Core.Download.RequestHandler;
using Elrenex.Tests.A;
using Elrenex.Core.GameObjectManager;
using Elrenex.Core.GameState;
using Elrenex.Core.JobManager;
using UnityEngine;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using VContainer;
using Xunit;

namespace Elrenex.Tests.D
{
    [Collection("D")]
    public sealed class ProcessingDownloadTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("elrenex-d-").FullName;
        private readonly MultiProjectAddressableLoader _loader = new MultiProjectAddressableLoader();
        private readonly ProcessingManagerForDownload _manager;
        private readonly ApiFixture _api;

        /// <summary>
        /// The download side registered as RootLifeTimeScope registers it (ElrenexApi on the backend
        /// stand-in), injected into the component.
        /// </summary>
        public ProcessingDownloadTests()
        {
            _api = new ApiFixture(builder =>
            {
                builder.Register<GameObjectSpawner>(_ => new GameObjectSpawner(GameObjectSpawner.PoolMode.LOCAL), Lifetime.Singleton);
                builder.Register<IJobManager>(_ => new JobManager(10), Lifetime.Singleton);
                builder.RegisterInstance(_loader);
                builder.Register<IDownloadManager>(container =>
                {
                    var downloadManager = new DownloadManager(container.Resolve<IJobManager>());
                    downloadManager.RegisterRequestHandlerFactory(() => new FileDownloadHandler(new HttpFileDownloadClient()));
                    downloadManager.RegisterRequestHandlerFactory(() => new AddressableDownloadHandler(container.Resolve<MultiProjectAddressableLoader>()));
                    return downloadManager;
                }, Lifetime.Singleton);
            });
            var owner = new GameObject("downloads");
            owner.SetActive(false);
            _manager = owner.AddComponent<ProcessingManagerForDownload>();
            _api.Container.Inject(_manager);
            owner.SetActive(true);

            var catalog = Directory.CreateDirectory(Path.Combine(_folder, "catalog_world")).FullName;
            File.WriteAllBytes(Path.Combine(catalog, "Tree.prefab"), new byte[3000]);
            File.WriteAllBytes(Path.Combine(catalog, "Venue.unity"), new byte[5000]);
            File.WriteAllBytes(Path.Combine(catalog, "Lamp.prefab"), new byte[4096]);
            File.WriteAllBytes(Path.Combine(catalog, "Stage.prefab"), new byte[6144]);
            _loader.RegisterCatalogAlias(catalog, "world");
        }

        // J33: an addressable is downloaded and spawned, a scene is downloaded and opened, and a
        // missing key is reported as a failed spawn.
        [Fact]
        public Task AddressablesAreSpawnedAndScenesOpened() => ApiFixture.Run(async () =>
        {
            var spawned = new ConcurrentDictionary<int, AddressableSpawnResult>();
            _manager.OnAddressableSpawned += result => spawned[result.GameObjectID] = result;

            var treeId = await _manager.DownloadAddressable<GameObject>("world", "Tree");
            var missingId = await _manager.DownloadAddressable<GameObject>("world", "Missing");
            var opened = new TaskCompletionSource<SceneInstance>();
            await _manager.DownloadSceneAddressable("world", "Venue", LoadSceneMode.Additive,
                (scene, _) => opened.SetResult(scene), () => opened.SetException(new Exception("scene failed")));

            var venue = await opened.Task.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal("Venue", venue.Scene.name);
            Assert.True(venue.Scene.isLoaded);
            await ApiFixture.WaitUntil(() => spawned.ContainsKey(treeId) && spawned.ContainsKey(missingId));
            Assert.True(spawned[treeId].IsSuccessMatch(treeId));
            Assert.StartsWith("Tree", spawned[treeId].GoVisual.name);
            Assert.False(spawned[missingId].IsSuccess);
        });

        // J34: the aggregate progress never goes back, counts each job's bytes, and ends with an
        // "all done" report at 100 %. The event is static, so only reports of these sizes are ours.
        [Fact]
        public void AggregateProgressRisesToAFullFinalReport()
        {
            var reports = new ConcurrentQueue<DownloadProgressInfo>();
            Action<DownloadProgressInfo> onProgress = info =>
            {
                if (info.TotalBytes is 4096 or 10240)
                    reports.Enqueue(info);
            };
            Func<DownloadProgressInfo, bool> isFinal = r => r.Percent01 == 1f && r.SpeedBytesPerSec == 0f && r.DebugTotalJobs == 2;
            ProcessingManager.OnUpdateDownloadProgress += onProgress;
            // As in the program, the downloads and their `await`s run on the thread that runs the frames.
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(UnitySynchronizationContext.Instance);
            try
            {
                var lamp = _manager.DownloadAddressable<GameObject>("world", "Lamp", (_, _) => { });
                var stage = _manager.DownloadAddressable<GameObject>("world", "Stage", (_, _) => { });
                RunFrames(10, () => reports.Any(isFinal));
                // Any report after the final one would show here.
                RunFrames(1.5, () => false);

                Assert.True(lamp.IsCompletedSuccessfully && stage.IsCompletedSuccessfully);
                var all = reports.ToArray();
                for (var i = 1; i < all.Length; i++)
                    Assert.True(all[i].Percent01 >= all[i - 1].Percent01);
                var final = all.Last(isFinal);
                Assert.Equal(10240, final.TotalBytes);
                Assert.Equal(10240, final.DownloadedBytes);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
                ProcessingManager.OnUpdateDownloadProgress -= onProgress;
            }
        }

        // J32: a resource key is turned into its signed URL by the API, its file lands in the save
        // folder under the resource's file name, and is loaded as an audio clip.
        [Fact]
        public Task AudioClipByResourceKeyIsDownloadedAndLoaded() => ApiFixture.Run(async () =>
        {
            var content = Enumerable.Range(0, 9000).Select(i => (byte)(i % 251)).ToArray();
            File.WriteAllBytes(Path.Combine(_api.Folder, "song.mp3"), content);
            var saveFolder = Path.Combine(_folder, "sounds");

            Assert.Equal("song", (await _manager.DownloadAudioClipsByResourceKey("song-1", saveFolder)).name);
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(saveFolder, "song.mp3")));
        });

        // J32 and J34: files by URL from the backend's /files keep their names and a second request is answered from
        // the save folder; a missing file is reported, not returned. The aggregate progress counts the files' sizes
        // (their HEAD answers) and reports a speed while the session runs.
        [Fact]
        public void FilesByUrlKeepTheirNamesAndTheProgressCountsTheirBytes()
        {
            var song = Enumerable.Range(0, 7000).Select(i => (byte)i).ToArray();
            var intro = Enumerable.Range(0, 9000).Select(i => (byte)(i % 7)).ToArray();
            File.WriteAllBytes(Path.Combine(_api.Folder, "song.mp3"), song);
            File.WriteAllBytes(Path.Combine(_api.Folder, "intro.mp3"), intro);
            var cacheFolder = Directory.CreateDirectory(Path.Combine(_folder, "cache")).FullName;
            string Url(string name) => $"{_api.Backend.BaseUrl}/files/{name}?signature=s1";
            var reports = new ConcurrentQueue<DownloadProgressInfo>();
            Action<DownloadProgressInfo> onProgress = info =>
            {
                if (info.TotalBytes == 16000)
                    reports.Enqueue(info);
            };
            ProcessingManager.OnUpdateDownloadProgress += onProgress;
            // As in the program, the downloads and their `await`s run on the thread that runs the frames.
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(UnitySynchronizationContext.Instance);
            try
            {
                var first = _manager.DownloadFile(Url("song.mp3"), cacheFolder);
                var second = _manager.DownloadFile(Url("intro.mp3"), cacheFolder);
                RunFrames(10, () => reports.Any(r => r.Percent01 == 1f && r.SpeedBytesPerSec == 0f));
                Assert.Equal(Path.Combine(cacheFolder, "song.mp3"), first.Result);
                Assert.Equal(song, File.ReadAllBytes(first.Result));
                Assert.Equal(intro, File.ReadAllBytes(second.Result));
                Assert.Contains(reports, r => r.DownloadedBytes == 16000 && r.SpeedBytesPerSec > 0f);

                var again = _manager.DownloadFile(Url("song.mp3"), cacheFolder);
                var missing = _manager.DownloadFile(Url("gone.mp3"), cacheFolder);
                RunFrames(10, () => again.IsCompleted && missing.IsCompleted);
                Assert.Equal(first.Result, again.Result);
                Assert.True(missing.IsFaulted);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
                ProcessingManager.OnUpdateDownloadProgress -= onProgress;
            }
        }

        private static void RunFrames(double seconds, Func<bool> done)
        {
            for (var end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end && !done();)
            {
                EngineLoop.Tick();
                Thread.Sleep(10);
            }
        }

        public void Dispose()
        {
            _loader.UnloadAllCatalogs();
            _api.DisposeAsync().AsTask().Wait();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }
    }
}
