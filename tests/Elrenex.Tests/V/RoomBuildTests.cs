using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Elrenex.Features.Server.Fusion.Spawner;
using Elrenex.Features.Server.Sync;
using Elrenex.Features.Server.Sync.ChildComponent;
using Elrenex.Features.Server.Sync.ChildComponent.Event;
using Elrenex.Features.Server.Sync.Environment;
using Elrenex.Host;
using Elrenex.Shared.Datas;
using Fusion;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.V
{
    /// <summary>J81 build the networked room: a loaded layout makes ServerSpawner spawn each root entity and its component objects under it, and an object per environment.</summary>
    public class RoomBuildTests
    {
        static readonly string[] InGameManagers =
        {
            "Elrenex.Features.Server.Sync.InGamePresenter", "Elrenex.Features.Sync.Event.GameEventManager",
            "Elrenex.Features.Server.Sync.PlayerRemoteController", "Elrenex.Shared.Manager.InGameDataManager",
            "Elrenex.Shared.Media.MediaResourcesManager", "Elrenex.Shared.Media.DJGroupsManager",
            "Elrenex.Features.Client.Managers.SpectrumManager", "Elrenex.Features.Server.Sync.Environment.EnvironmentEventManager",
        };

        [Fact]
        public async Task J81_loaded_layout_spawns_root_objects_with_their_component_children()
        {
            EngineLoop.Reset();
            var scene = new SceneBuilder();
            scene.DoNotFollow(SceneBuilder.Find("Elrenex.Service.Worlds.VrWorldApiHelper"));
            scene.Add("Elrenex.Core.Ioc.RootLifeTimeScope");
            scene.Add("Elrenex.Core.Ioc.ServerRootLifetimeScope");
            // The in-game scope with the managers the room objects register with, as ServerScene builds it.
            var inGame = scene.Add(SceneBuilder.Find("Elrenex.Shared.VContainer.InGameLifeTimeScope"));
            foreach (var name in InGameManagers)
                scene.AddChild(SceneBuilder.Find(name), inGame.gameObject);
            SceneBuilder.Set(inGame, "InGamePresenter", inGame.GetComponentInChildren(SceneBuilder.Find("Elrenex.Features.Server.Sync.InGamePresenter"), true));
            var spawner = (ServerSpawner)scene.Add(typeof(ServerSpawner));
            var runnerObject = new GameObject("ServerRunner");
            var events = runnerObject.AddComponent<NetworkEvents>();
            var runner = runnerObject.AddComponent<NetworkRunner>();
            SceneBuilder.Set(spawner, "_networkEvents", events);
            SceneBuilder.Set(spawner, "roomObjectPrefab", scene.Prefab("roomObjectPrefab", typeof(ParentSyncObjectController)));
            SceneBuilder.Set(spawner, "transformComponentPrefab", 
                scene.Prefab("transformComponentPrefab", typeof(TransformComponentEventController), typeof(TransformComponentController), typeof(TransformObjectNetworkSync)));
            SceneBuilder.Set(spawner, "environmentPrefab", scene.Prefab("environmentPrefab", typeof(EnvironmentObjectController)));
            spawner.NetworkRunner = runner;
            try
            {
                await runner.StartGame(new StartGameArgs { GameMode = GameMode.Server, SessionName = "wvenue_1" });
                // Spawners of earlier tests never leave the static event: start from this scene's spawner alone.
                typeof(LayoutModelLoader).GetField(nameof(LayoutModelLoader.OnLoaded), BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
                scene.Activate();
                var layout = new RoomLayoutData
                {
                    Environments = new List<EnvironmentData> { new EnvironmentData { Id = "day" } },
                    Spawnpoints = new List<Vector3> { new Vector3(1, 0, 1) },
                    Entities = new List<EntityData>
                    {
                        new EntityData { Id = "e1", Name = "Stage", Resource = new ResourceData { key = "props", type = "prefab", version = "1" },
                            Components = new[] { JObject.Parse(@"{ ""$type"": ""Elrenex.Core.Component.Transform, Elrenex.Core"", ""id"": ""c1"",
                                   ""inboundMessageHandler"": { ""records"": [] }, ""outboundMessageHandler"": { ""records"": [] } }"),
                                                 JObject.Parse(@"{ ""$type"": ""Elrenex.Core.Component.Unknown, Elrenex.Core"", ""id"": ""c2"" }") } },
                    }
                };
                var onLoaded = (Action<RoomLayoutData>)typeof(LayoutModelLoader).GetField(nameof(LayoutModelLoader.OnLoaded), BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                onLoaded(layout);

                var root = UnityEngine.Object.FindObjectsOfType<ParentSyncObjectController>().Single(p => p.Object.Runner == runner);
                Assert.Equal("e1", root.NetworkedSceneObject.id.ToString());
                var child = Assert.Single(root.GetComponentsInChildren<TransformObjectNetworkSync>());
                Assert.Equal("c1", child.Id);
                Assert.Same(runner, child.Object.Runner);
                // Each environment gets its object, which DJ environment messages reach.
                var environments = inGame.GetComponentInChildren<EnvironmentEventManager>(true).GetEnvironmentResources();
                Assert.Equal("day", typeof(EnvironmentObjectController).GetProperty("EnvironmentId", BindingFlags.Instance | BindingFlags.NonPublic)
                    .GetValue(Assert.Single(environments)).ToString());
            }
            finally
            {
                typeof(LayoutModelLoader).GetField(nameof(LayoutModelLoader.OnLoaded), BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            }
        }
    }
}
