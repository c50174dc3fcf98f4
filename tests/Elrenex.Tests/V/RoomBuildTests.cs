using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Elrenex.Backend;
using Elrenex.Core.Addressable;
using Elrenex.Core.GameState;
using Elrenex.Features.Server.Fusion.Runner;
using Elrenex.Features.Server.Fusion.Spawner;
using Elrenex.Features.Server.Sync;
using Elrenex.Features.Server.Sync.ChildComponent;
using Elrenex.Features.Server.Sync.Environment;
using Elrenex.Features.Sync.Event;
using Elrenex.Host;
using Elrenex.Shared.Datas;
using Elrenex.Shared.Utils;
using Fusion;
using Newtonsoft.Json.Linq;
using UnityEngine;
using VContainer;
using VContainer.Unity;
using Xunit;
using Object = UnityEngine.Object;

namespace Elrenex.Tests.V
{
    /// <summary>J81 build the networked room: a loaded layout makes ServerSpawner spawn each root entity and its component
    /// objects under it, and an object per environment; J85 object events in a room built with nothing to download.</summary>
    public class RoomBuildTests
    {
        static readonly FieldInfo OnLoaded = typeof(LayoutModelLoader).GetField(nameof(LayoutModelLoader.OnLoaded), BindingFlags.Static | BindingFlags.NonPublic);

        internal static EntityData Entity(string id, string name, string key, string parentId = null) => new EntityData
        {
            Id = id, Name = name, ParentId = parentId, Resource = new ResourceData { key = key, type = "prefab", version = "props" },
            Components = new[] { JObject.Parse(@"{ ""$type"": ""Elrenex.Core.Component.Transform, Elrenex.Core"", ""id"": ""c-" + id + @""",
                ""inboundMessageHandler"": { ""records"": [] }, ""outboundMessageHandler"": { ""records"": [] } }"),
                                 JObject.Parse(@"{ ""$type"": ""Elrenex.Core.Component.Unknown, Elrenex.Core"", ""id"": ""u-" + id + @""" }") }
        };

        /// <summary>The host's server scene, its runner started and the room config spawned as ServerRunner does, and the
        /// layout handed to the spawner as the loader hands it (after clearing the last room's setup status), with the
        /// world's "props" catalog holding the given models. Awaits continue on the frame thread, as in the program.</summary>
        internal static async Task Room(RoomLayoutData layout, Action<NetworkRunner> check, params string[] models)
        {
            EngineLoop.Reset();
            var folder = Directory.CreateTempSubdirectory("elrenex-v-").FullName;
            File.WriteAllText(Path.Combine(folder, "data.json"), @"{ ""unity_token"": ""local-server"" }");
            await using var backend = BackendServer.Start(0, Path.Combine(folder, "data.json"), folder);
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(UnitySynchronizationContext.Instance);
            // The API's endpoints point at this backend, as the host's settings make them.
            EnvExt.BackendUrl = backend.BaseUrl;
            LifetimeScope root = null;
            try
            {
                // Spawners of earlier tests never leave the static event: start from this scene's spawner alone.
                OnLoaded.SetValue(null, null);
                var scene = ServerScene.Build(new HostSettings { Backend = backend.BaseUrl });
                root = (LifetimeScope)scene.Get(SceneBuilder.Find("Elrenex.Core.Ioc.RootLifeTimeScope"));
                var serverRunner = Object.FindObjectsByType<ServerRunner>(FindObjectsInactive.Include, FindObjectsSortMode.None).Single();
                EngineLoop.ActivateTogether(scene.Roots.Where(r => r != serverRunner.gameObject));
                var runner = serverRunner.GetComponent<NetworkRunner>();
                Frames(runner.StartGame(new StartGameArgs { GameMode = GameMode.Server, SessionName = "wvenue_1" }));
                // StartDedicatedServer goes on with the world id Awake took from the session.
                SceneBuilder.Set(serverRunner, "_currentWorldId", "wvenue");
                Object.FindAnyObjectByType<ServerSpawner>(FindObjectsInactive.Include).NetworkRunner = runner;
                typeof(ServerRunner).GetMethod("SpawnRoomConfig", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(serverRunner, null);
                foreach (var model in models)
                    File.WriteAllBytes(Path.Combine(folder, model + ".prefab"), new byte[64]);
                root.Container.Resolve<MultiProjectAddressableLoader>().RegisterCatalogAlias(folder, "props");
                root.Container.Resolve<ProcessingManagerForComponent>().ClearAll();
                ((Action<RoomLayoutData>)OnLoaded.GetValue(null))(layout);
                check(runner);
            }
            finally
            {
                OnLoaded.SetValue(null, null);
                // The engine's catalogs are global: later tests must not find this one's models.
                root?.Container.Resolve<MultiProjectAddressableLoader>().UnloadAllCatalogs();
                SynchronizationContext.SetSynchronizationContext(context);
                EnvExt.BackendUrl = null;
            }
        }

        static void Frames(Task task)
        {
            for (var i = 0; i < 500 && !task.IsCompleted; i++) { EngineLoop.Tick(); Thread.Sleep(10); }
            task.GetAwaiter().GetResult();
        }

        static ParentSyncObjectController Spawned(NetworkRunner runner, string id) =>
            Object.FindObjectsOfType<ParentSyncObjectController>().Single(p => p.Object.Runner == runner && p.NetworkedSceneObject.id.ToString() == id);

        [Fact]
        public Task J81_loaded_layout_spawns_root_objects_with_their_component_children_and_children_under_their_parent() => Room(new RoomLayoutData
        {
            Environments = new List<EnvironmentData> { new EnvironmentData { Id = "day" } },
            Spawnpoints = new List<Vector3> { new Vector3(1, 0, 1) },
            // The stage's model is downloaded; the lamp, spawned after it, names it as its parent.
            Entities = new List<EntityData> { Entity("e1", "Stage", "Stage"), Entity("e2", "Lamp", "", parentId: "e1") }
        }, runner =>
        {
            var root = Spawned(runner, "e1");
            for (var i = 0; i < 300 && root.GetVisualComponent() == null; i++) { EngineLoop.Tick(); Thread.Sleep(10); }
            Assert.NotNull(root.GetVisualComponent());
            var child = Assert.Single(root.GetComponentsInChildren<TransformObjectNetworkSync>().Where(c => c.transform.parent == root.transform));
            Assert.Equal("c-e1", child.Id);
            Assert.Same(runner, child.Object.Runner);
            Assert.Same(root.transform, Spawned(runner, "e2").transform.parent);
            // Each environment gets its object, which DJ environment messages reach.
            var environments = Object.FindAnyObjectByType<EnvironmentEventManager>(FindObjectsInactive.Include).GetEnvironmentResources();
            Assert.Equal("day", typeof(EnvironmentObjectController).GetProperty("EnvironmentId", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(Assert.Single(environments)).ToString());
        }, "Stage");

        [Fact]
        public Task J85_a_message_reaches_its_component_in_a_room_with_nothing_to_download() => Room(new RoomLayoutData
        {
            Environments = new List<EnvironmentData>(),
            Entities = new List<EntityData> { Entity("e1", "Stage", "") }
        }, runner =>
        {
            var component = Spawned(runner, "e1").GetComponentInChildren<TransformObjectNetworkSync>();
            Spawned(runner, "e1").ParentObjectEventController.SendMessage(new EventMessageData
                { ParentNetworkIdToReceive = "e1", ComponentNetworkIdToReceive = "c-e1", TriggerCondition = "OnTriggerStart" });
            // The room is set up once built, so the message is delivered at once (no frame runs: an earlier room's
            // setup check, due a second after its last status, cannot complete this one's).
            Assert.True(component.IsOn);
        });
    }
}
