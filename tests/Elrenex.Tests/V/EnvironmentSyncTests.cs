using System;
using System.Threading.Tasks;
using Elrenex.Core.Download;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Features.Client.Managers;
using Elrenex.Features.Server.Sync;
using Elrenex.Features.Server.Sync.Environment;
using Elrenex.Features.Sync.Event;
using Elrenex.Shared.Manager;
using Elrenex.Shared.Media;
using Elrenex.Shared.VContainer;
using Fusion;
using UnityEngine;
using VContainer;
using Xunit;

namespace Elrenex.Tests.V
{
    /// <summary>J86 environment sync: a DJ environment message reaches the spawned environment, which turns on with its default weather only.</summary>
    public class EnvironmentSyncTests
    {
        [Fact]
        public async Task J86_environment_message_turns_the_environment_and_default_effects_on_and_another_environment_off()
        {
            EngineLoop.Reset();
            var managers = new GameObject("InGame");
            var environments = managers.AddComponent<EnvironmentEventManager>();
            var builder = new ContainerBuilder();
            builder.RegisterInstance<IDownloadManager>(null);
            builder.RegisterInstance<ElrenexApi>(null);
            builder.RegisterInstance(managers.AddComponent<PlayerRemoteController>());
            builder.RegisterInstance(managers.AddComponent<GameEventManager>());
            builder.RegisterInstance(managers.AddComponent<InGameDataManager>());
            builder.RegisterInstance(managers.AddComponent<MediaResourcesManager>());
            builder.RegisterInstance(managers.AddComponent<DJGroupsManager>());
            builder.RegisterInstance(managers.AddComponent<SpectrumManager>());
            builder.RegisterInstance(new StreamsProjectorManager());
            builder.RegisterInstance(environments);
            var presenter = managers.AddComponent<InGamePresenter>();
            builder.Build().Inject(presenter);
            var scopeObject = new GameObject("Scope");
            scopeObject.SetActive(false);
            scopeObject.AddComponent<InGameLifeTimeScope>().InGamePresenter = presenter;
            InGameLifeTimeScope.Instance = scopeObject.GetComponent<InGameLifeTimeScope>();

            var runner = new GameObject("Runner").AddComponent<NetworkRunner>();
            await runner.StartGame(new StartGameArgs { GameMode = GameMode.Host, SessionName = "env-" + Guid.NewGuid() });
            var prefab = new GameObject("Environment");
            prefab.AddComponent<NetworkObject>();
            prefab.AddComponent<EnvironmentObjectController>();
            new GameObject("Visual").transform.SetParent(prefab.transform);
            foreach (var name in new[] { "Rain", "Snow" })
            {
                var effect = new GameObject(name);
                effect.transform.SetParent(prefab.transform);
                effect.AddComponent<NetworkObject>();
                if (name == "Rain") effect.AddComponent<RainEffectController>(); else effect.AddComponent<SnowEffectController>();
            }
            // The prefab's inspector wiring of the visual.
            var environment = runner.Spawn(prefab, onBeforeSpawned: (_, o) =>
            {
                var controller = o.GetComponent<EnvironmentObjectController>();
                typeof(EnvironmentObjectController).GetField("_visualEnviroment", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .SetValue(controller, o.transform.Find("Visual").gameObject);
                // As ServerSpawner sets up the object of each environment of the layout.
                controller.Setup(new Elrenex.Shared.Datas.EnvironmentData { Id = "day" }, null, null);
            }).GetComponent<EnvironmentObjectController>();
            var visual = environment.transform.Find("Visual").gameObject;
            var rain = environment.GetComponentInChildren<RainEffectController>();
            var snow = environment.GetComponentInChildren<SnowEffectController>();
            Assert.Contains(environment, environments.GetEnvironmentResources());

            rain.IsDefault = true;
            environments.OnReceivedMessage(new EnvironmentEventMessageData { environmentId = "day" });
            EngineLoop.Tick();
            Assert.True(environment.IsOn);
            Assert.True(visual.activeSelf);
            Assert.True(rain.IsOn);
            Assert.False(snow.IsOn);

            environments.OnReceivedMessage(new EnvironmentEventMessageData { environmentId = "other" });
            EngineLoop.Tick();
            Assert.False(environment.IsOn);
            Assert.False(visual.activeSelf);
            await runner.Shutdown();
        }
    }
}
