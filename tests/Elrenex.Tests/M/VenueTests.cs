using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments;
using Elrenex.Core.Addressable;
using Elrenex.Core.Ioc;
using Elrenex.Core.Settings;
using Elrenex.Features.Server.Sync;
using Elrenex.Shared.Datas;
using Elrenex.Shared.VContainer;
using Elrenex.Tests.C;
using Elrenex.Tests.U;
using VContainer;
using Xunit;
using Environment = Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments.Environment;

namespace Elrenex.Tests.M
{
    [Collection("U")]
    public sealed class VenueTests
    {
        // J101: in a joined world, the in-game scene's EnvironmentManager builds the layout's default environment: its
        // scene is loaded from the world's catalog, its categories are built, its light is the base light blended
        // toward the default weather by the weather's intensity, and its day clock goes to the shared settings.
        [Fact]
        public void EnvironmentIsBuiltFromItsLayoutData() => InGameFixture.Play(ui =>
        {
            Assert.NotNull(InGameLifeTimeScope.Instance.GetComponentInChildren<EnvironmentManager>(true));
            var loader = RootLifeTimeScope.Instance.Container.Resolve<MultiProjectAddressableLoader>();
            try
            {
                File.WriteAllBytes(Path.Combine(ui.Folder, "Night.unity"), new byte[16]);
                loader.RegisterCatalogAlias(ui.Folder, "venue");
                var layout = new RoomLayoutData
                {
                    Entities = new List<EntityData>(),
                    Environments = new List<EnvironmentData>
                    {
                        new EnvironmentData
                        {
                            Id = "env-night", IsDefault = true, Scene = new ResourceData { key = "Night", version = "venue" }, Entities = new List<EntityData>(),
                            LightSettings = new LightSettingsData { AmbientIntensity = 1f, AmbientColor = "#000000FF", DirectionalLightIntensity = 2f, DirectionalLightColor = "#FFFFFFFF" },
                            WeatherSettings = new List<WeatherSettings>
                            {
                                new WeatherSettings { IsDefault = false, Intensity = 1f },
                                new WeatherSettings { IsDefault = true, Intensity = 0.5f, LightSettings = new LightSettingsData { AmbientIntensity = 0f, AmbientColor = "#FFFFFFFF", DirectionalLightIntensity = 0f } }
                            },
                            TimeSettings = new TimeSettingsData { IsDynamic = false, DayLength = 1200f, CurrentTime = 300f }
                        }
                    }
                };
                InGameFixture.Loaded(layout);
                ui.Until(() => UiFixture.Shown<Environment>()?.Categories.ContainsKey(TypeEnvironment.TIME) == true, 10, "environment built");

                var environment = UiFixture.Shown<Environment>();
                Assert.True(environment.Categories.ContainsKey(TypeEnvironment.LIGHTING));
                Assert.True(environment.Categories.ContainsKey(TypeEnvironment.WEATHER));
                Assert.False(environment.Categories.ContainsKey(TypeEnvironment.FOG));
                var light = ClientRootLifetimeScope.Instance.Container.Resolve<GlobalSettingsManager>().GetLightSettings();
                Assert.Equal(0.5f, light.AmbientIntensity, 3);
                Assert.Equal(1f, light.DirectionalLightIntensity, 3);
                Assert.Equal("#808080FF", light.AmbientColor);
            }
            finally
            {
                loader.UnloadAllCatalogs();
            }
        });
    }
}
