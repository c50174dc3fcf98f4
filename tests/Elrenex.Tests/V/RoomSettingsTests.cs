/*
 * The first test builds the in-game managers on one GameObject and registers them in a VContainer
 * container, with the download manager and API registered as null. It injects the InGamePresenter,
 * installs an inactive lifetime scope as the static Instance, and spawns a RoomSettingsController
 * on a host runner. It then checks that the controller landed on the data manager and how
 * presenter.GetManager resolves services. The second test builds a room from a three-entity layout
 * through RoomBuildTests.Room and checks the resource count the room settings report.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elrenex.Core.Download;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Features.Client.Managers;
using Elrenex.Features.Server.Sync;
using Elrenex.Features.Server.Sync.Environment;
using Elrenex.Features.Sync.Event;
using Elrenex.Shared.Datas;
using Elrenex.Shared.Manager;
using Elrenex.Shared.Media;
using Elrenex.Shared.VContainer;
using Fusion;
using UnityEngine;
using VContainer;
using Xunit;
using Object = UnityEngine.Object;

namespace Elrenex.Tests.V
{
    /// <summary>J91 room settings and in-game services: the spawned room settings reach the data manager the presenter finds,
    /// and count the resources of the room's layout once it is loaded.</summary>
    public class RoomSettingsTests
    {
        [Fact]
        public async Task J91_spawned_room_settings_are_set_on_the_data_manager_found_through_the_presenter()
        {
            EngineLoop.Reset();
            var managers = new GameObject("InGame");
            var data = managers.AddComponent<InGameDataManager>();
            var events = managers.AddComponent<GameEventManager>();
            var builder = new ContainerBuilder();
            // Registering null lets injection resolve these types; the lookup at the end of the
            // test shows that a null service is not returned later.
            builder.RegisterInstance<IDownloadManager>(null);
            builder.RegisterInstance<ElrenexApi>(null);
            builder.RegisterInstance(managers.AddComponent<PlayerRemoteController>());
            builder.RegisterInstance(events);
            builder.RegisterInstance(data);
            builder.RegisterInstance(managers.AddComponent<MediaResourcesManager>());
            builder.RegisterInstance(managers.AddComponent<DJGroupsManager>());
            builder.RegisterInstance(managers.AddComponent<SpectrumManager>());
            builder.RegisterInstance(new StreamsProjectorManager());
            builder.RegisterInstance(managers.AddComponent<EnvironmentEventManager>());
            var presenter = managers.AddComponent<InGamePresenter>();
            // Injecting fills the presenter's dependencies from the container before anything asks
            // it for a manager.
            builder.Build().Inject(presenter);
            var scopeObject = new GameObject("Scope");
            // Kept inactive so the scope's Awake does not run; the presenter and the static
            // Instance are set by hand instead.
            scopeObject.SetActive(false);
            var scope = scopeObject.AddComponent<InGameLifeTimeScope>();
            scope.InGamePresenter = presenter;
            InGameLifeTimeScope.Instance = scope;

            var runner = new GameObject("Runner").AddComponent<NetworkRunner>();
            await runner.StartGame(new StartGameArgs { GameMode = GameMode.Host, SessionName = "room-" + Guid.NewGuid() });
            var prefab = new GameObject("RoomSettings");
            prefab.AddComponent<NetworkObject>();
            prefab.AddComponent<RoomSettingsController>();
            var room = runner.Spawn(prefab).GetComponent<RoomSettingsController>();

            // Same checks reference identity, so the spawned controller itself must be the one
            // stored on the data manager.
            Assert.Same(room, data.RoomSettingsController);
            Assert.Same(events, presenter.GetManager<GameEventManager>());
            // A service left null by injection is not found later.
            Assert.Throws<InvalidOperationException>(() => presenter.GetManager<IDownloadManager>());
            await runner.Shutdown();
        }

        [Fact]
        public Task J91_room_settings_count_the_resources_of_the_loaded_layout() => RoomBuildTests.Room(new RoomLayoutData
        {
            Environments = new List<EnvironmentData>(),
            Entities = new List<EntityData>
                { RoomBuildTests.Entity("e1", "Stage", "Stage"), RoomBuildTests.Entity("e2", "Lamp", ""), RoomBuildTests.Entity("e3", "Speaker", "Speaker") }
        }, runner => Assert.Equal(2, Object.FindAnyObjectByType<RoomSettingsController>().RoomSettings.ResourcesCount), "Stage", "Speaker");
    }
}
