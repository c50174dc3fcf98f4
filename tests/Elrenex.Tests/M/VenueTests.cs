using System.Collections.Generic;
using System.Threading.Tasks;
using Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments;
using Elrenex.Core.Settings;
using Elrenex.Features.Client.Managers;
using Elrenex.Shared.Datas;
using UnityEngine;
using VContainer;
using Xunit;
using Environment = Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments.Environment;

namespace Elrenex.Tests.M
{
    public sealed class VenueTests
    {
        // J101: an environment of a layout is built into its categories, its light is the base
        // light blended toward the default weather by the weather's intensity, its day clock goes
        // to the shared settings, and shutting it down takes the categories and the blend away.
        [Fact]
        public async Task EnvironmentIsBuiltFromItsLayoutDataAndShutDown()
        {
            EngineLoop.Reset();
            var managers = new GameObject("managers");
            var settings = managers.AddComponent<GlobalSettingsManager>();
            var sounds = managers.AddComponent<SoundsManager>();
            var builder = new ContainerBuilder();
            builder.RegisterInstance(settings);
            builder.RegisterInstance(sounds);
            var container = builder.Build();

            var data = new EnvironmentData
            {
                Id = "env-night",
                IsDefault = true,
                LightSettings = new LightSettingsData { AmbientIntensity = 1f, AmbientColor = "#000000FF", DirectionalLightIntensity = 2f, DirectionalLightColor = "#FFFFFFFF" },
                WeatherSettings = new List<WeatherSettings>
                {
                    new WeatherSettings { IsDefault = false, Intensity = 1f },
                    new WeatherSettings { IsDefault = true, Intensity = 0.5f, LightSettings = new LightSettingsData { AmbientIntensity = 0f, AmbientColor = "#FFFFFFFF", DirectionalLightIntensity = 0f } }
                },
                TimeSettings = new TimeSettingsData { IsDynamic = false, DayLength = 1200f, CurrentTime = 300f }
            };

            var environment = new GameObject("Environment").AddComponent<Environment>();
            container.Inject(environment);
            environment.Setup(data);
            await environment.EnvironmentController.InitializeAsync(null, environment.transform);

            Assert.True(environment.Categories.ContainsKey(TypeEnvironment.LIGHTING));
            Assert.True(environment.Categories.ContainsKey(TypeEnvironment.WEATHER));
            Assert.True(environment.Categories.ContainsKey(TypeEnvironment.TIME));
            Assert.False(environment.Categories.ContainsKey(TypeEnvironment.FOG));
            var light = settings.GetLightSettings();
            Assert.Equal(0.5f, light.AmbientIntensity, 3);
            Assert.Equal(1f, light.DirectionalLightIntensity, 3);
            Assert.Equal("#808080FF", light.AmbientColor);

            await environment.EnvironmentController.ShutdownAsync();
            Assert.Empty(environment.Categories);
            Assert.Equal(1f, settings.GetLightSettings().AmbientIntensity);
        }
    }
}
