using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Elrenex.Core.Addressable;
using Elrenex.Core.Ioc;
using Elrenex.Features.Server.Sync;
using Elrenex.Features.Server.Sync.ChildComponent;
using Elrenex.Features.Server.Sync.ChildComponent.Event;
using Elrenex.Features.Sync.Event;
using Elrenex.Host;
using Elrenex.Shared.Datas;
using Elrenex.Shared.LocalObject;
using Newtonsoft.Json.Linq;
using UnityEngine;
using VContainer;
using VContainer.Unity;
using Xunit;

namespace Elrenex.Tests.V
{
    /// <summary>J88 local objects: a loaded layout makes LocalObjectManager build one local object per entity of the
    /// current environment, with its component objects, parented by parentId and registered for events.</summary>
    public class LocalObjectTests
    {
        static readonly string[] InGameManagers =
        {
            "Elrenex.Features.Server.Sync.InGamePresenter", "Elrenex.Features.Sync.Event.GameEventManager",
            "Elrenex.Features.Server.Sync.PlayerRemoteController", "Elrenex.Shared.Manager.InGameDataManager",
            "Elrenex.Shared.Media.MediaResourcesManager", "Elrenex.Shared.Media.DJGroupsManager",
            "Elrenex.Features.Client.Managers.SpectrumManager", "Elrenex.Features.Server.Sync.Environment.EnvironmentEventManager",
        };

        static JObject Transform(float x) => JObject.Parse(@"{ ""$type"": ""Elrenex.Core.Component.Transform, Elrenex.Core"", ""id"": ""t" + x + @""",
            ""position"": { ""x"": " + x + @", ""y"": 0, ""z"": 0 }, ""rotation"": { ""x"": 0, ""y"": 0, ""z"": 0 }, ""scale"": { ""x"": 1, ""y"": 1, ""z"": 1 },
            ""inboundMessageHandler"": { ""records"": [] }, ""outboundMessageHandler"": { ""records"": [] } }");

        [Fact]
        public void J88_loaded_layout_builds_the_local_objects_of_the_current_environment()
        {
            EngineLoop.Reset();
            var scene = new SceneBuilder();
            scene.DoNotFollow(SceneBuilder.Find("Elrenex.Service.Worlds.VrWorldApiHelper"));
            var root = (LifetimeScope)scene.Add("Elrenex.Core.Ioc.RootLifeTimeScope");
            var inGame = scene.Add(SceneBuilder.Find("Elrenex.Shared.VContainer.InGameLifeTimeScope"));
            foreach (var name in InGameManagers)
                scene.AddChild(SceneBuilder.Find(name), inGame.gameObject);
            // As in the server scene: the spectrum's audio source is handed in by the music player, not set in the scene.
            SceneBuilder.Set(inGame.GetComponentInChildren(SceneBuilder.Find(InGameManagers[6]), true), "_audioSource", null);
            SceneBuilder.Set(inGame, "InGamePresenter", inGame.GetComponentInChildren<InGamePresenter>(true));
            scene.DoNotFollow(typeof(LocalObjectManager));
            var manager = (LocalObjectManager)scene.Add(typeof(LocalObjectManager));
            // The local object prefab: an asset outside the scene, injected when instantiated.
            var prefabs = new GameObject("Prefabs") { hideFlags = HideFlags.DontSave };
            prefabs.SetActive(false);
            var prefab = new GameObject("LocalObject");
            prefab.transform.SetParent(prefabs.transform, false);
            prefab.AddComponent<Injector>();
            SceneBuilder.Set(manager, "parentLocalObjectPrefab", prefab.AddComponent<ParentLocalObjectController>());
            var onLoadedField = typeof(LayoutModelLoader).GetField(nameof(LayoutModelLoader.OnLoaded), BindingFlags.Static | BindingFlags.NonPublic);
            onLoadedField.SetValue(null, null);
            // As in the program, `await` continues on the frame loop of the thread that runs the frames.
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(UnitySynchronizationContext.Instance);
            try
            {
                scene.Activate();
                // The world's "props" catalog holds the lamp's visual.
                var catalog = Directory.CreateTempSubdirectory("elrenex-v-").FullName;
                File.WriteAllBytes(Path.Combine(catalog, "Lamp.prefab"), new byte[64]);
                root.Container.Resolve<MultiProjectAddressableLoader>().RegisterCatalogAlias(catalog, "props");
                var layout = new RoomLayoutData
                {
                    Entities = new List<EntityData>(),
                    Environments = new List<EnvironmentData>
                    {
                        new EnvironmentData { Id = "day", Entities = new List<EntityData>
                        {
                            new EntityData { Id = "table", Name = "Table", Components = new[] { Transform(2) } },
                            null, // a missing entity is skipped
                            new EntityData { Id = "cup", Name = "Cup", ParentId = "table", Components = new[] { Transform(1) } },
                            new EntityData { Id = "lamp", Name = "Lamp", Resource = new ResourceData { key = "Lamp", version = "props" }, Components = new[] { Transform(5) } },
                        } },
                        new EnvironmentData { Id = "night", Entities = new List<EntityData> { new EntityData { Id = "moon", Name = "Moon", Components = new JObject[0] } } },
                    }
                };
                ((Action<RoomLayoutData>)onLoadedField.GetValue(null))(layout);
                var events = inGame.GetComponentInChildren<GameEventManager>(true);
                ParentObjectEventController lamp = null;
                for (var i = 0; i < 500 && (lamp == null || lamp.transform.Find("Visual") == null); i++)
                {
                    EngineLoop.Tick();
                    Thread.Sleep(5);
                    events.GetObjectById("lamp", out lamp);
                }

                Assert.True(events.GetObjectById("table", out var table));
                Assert.True(events.GetObjectById("cup", out var cup));
                Assert.False(events.GetObjectById("moon", out _));
                Assert.Same(manager.LocalObjectsParent, table.transform.parent);
                Assert.Same(table.transform, cup.transform.parent);
                Assert.Equal(new Vector3(2, 0, 0), table.transform.localPosition);
                Assert.Equal(new Vector3(3, 0, 0), cup.transform.position);
                Assert.NotNull(cup.GetComponentInChildren<TransformComponentController>());
                // The downloaded visual is put under its object before the components are built from the layout.
                Assert.NotNull(lamp.transform.Find("Visual"));
                Assert.Equal(new Vector3(5, 0, 0), lamp.transform.localPosition);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
                onLoadedField.SetValue(null, null);
                // The engine's catalogs are global: later tests must not find this one's "Lamp".
                root.Container.Resolve<MultiProjectAddressableLoader>().UnloadAllCatalogs();
            }
        }
    }
}
