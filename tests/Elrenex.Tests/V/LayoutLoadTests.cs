/*
 * Writes a zip holding a layout JSON and a catalogs lock under "pack/" and points an inactive
 * ServerRunner at it by file URI. It fills a LayoutModelLoader's private dependencies by
 * reflection and clears its static OnLoaded event. It then starts a Fusion server runner, spawns a
 * LayoutLoaderSync prefab, and polls frames until the loader reports the layout it read into the
 * given RoomLayoutData.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading.Tasks;
using Elrenex.Core.Addressable;
using Elrenex.Core.GameState;
using Elrenex.Features.Server.Fusion.Runner;
using Elrenex.Features.Server.Sync;
using Elrenex.Shared.Datas;
using Fusion;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.V
{
    /// <summary>J80 load the world package: a spawned LayoutLoaderSync makes LayoutModelLoader read the zip the server runner links.</summary>
    public class LayoutLoadTests
    {
        /// <summary>
        /// Writes an instance field by name, public or private. GetField returns null for a missing
        /// name, so a misspelt field throws NullReferenceException here. Private fields declared on
        /// a base class are not found this way.
        /// </summary>
        static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

        [Fact]
        public async Task J80_spawned_layout_loader_reads_the_linked_zip_into_the_room_layout()
        {
            EngineLoop.Reset();
            // A new temporary directory on every run keeps the zip path from colliding with an
            // earlier run.
            var zip = Path.Combine(Directory.CreateTempSubdirectory("elrenex-v-").FullName, "world.zip");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                // Both entries sit under "pack/", the layout the loader is expected to read from.
                using (var w = new StreamWriter(archive.CreateEntry("pack/layoutModel.json").Open()))
                    w.Write(@"{ ""Environments"": [], ""Entities"": [], ""Spawnpoints"": [ { ""x"": 1, ""y"": 2, ""z"": 3 } ] }");
                using (var w = new StreamWriter(archive.CreateEntry("pack/catalogs-lock.json").Open()))
                    w.Write(@"{ ""props"": { ""windows"": ""https://cdn/props/catalog.json"" } }");
            }

            var runnerObject = new GameObject("ServerRunner");
            // Deactivated before the component is added, so the ServerRunner's Awake does not run;
            // only its LinkProjectFile is used.
            runnerObject.SetActive(false);
            // new Uri(zip).AbsoluteUri turns the local path into a file URI.
            runnerObject.AddComponent<ServerRunner>().LinkProjectFile = new Uri(zip).AbsoluteUri;
            var loader = new GameObject("LayoutModelLoader").AddComponent<LayoutModelLoader>();
            var roomData = new RoomLayoutData();
            var addressables = new MultiProjectAddressableLoader();
            // The loader writes into this roomData, which the final assertions inspect.
            Set(loader, "_roomLayoutData", roomData);
            Set(loader, "_addressableLoader", addressables);
            Set(loader, "_processingManagerForDownload", new GameObject("D").AddComponent<ProcessingManagerForDownload>());
            Set(loader, "_processingManagerForComponent", new GameObject("C").AddComponent<ProcessingManagerForComponent>());
            RoomLayoutData loaded = null;
            Action<RoomLayoutData> onLoaded = d => loaded = d;
            // Spawners of earlier tests never leave the static event and may throw before this listener is reached.
            typeof(LayoutModelLoader).GetField(nameof(LayoutModelLoader.OnLoaded), BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            LayoutModelLoader.OnLoaded += onLoaded;
            // The finally block unsubscribes even on failure, so later tests do not call this
            // listener.
            try
            {
                var runner = new GameObject("Runner").AddComponent<NetworkRunner>();
                await runner.StartGame(new StartGameArgs { GameMode = GameMode.Server, SessionName = "wvenue_1" });
                var prefab = new GameObject("LayoutPrefab");
                prefab.AddComponent<NetworkObject>();
                prefab.AddComponent<LayoutLoaderSync>();
                runner.Spawn(prefab);

                // Up to 300 rounds of a tick plus a 10 ms delay (roughly three seconds), ending as
                // soon as the listener has set loaded.
                for (var i = 0; i < 300 && loaded == null; i++) { EngineLoop.Tick(); await Task.Delay(10); }
            }
            finally { LayoutModelLoader.OnLoaded -= onLoaded; }

            Assert.NotNull(loaded);
            // The single spawn point parsed from the JSON {1, 2, 3}.
            Assert.Equal(new Vector3(1, 2, 3), Assert.Single(roomData.Spawnpoints));
            Assert.NotNull(roomData.Entities);
        }
    }
}
