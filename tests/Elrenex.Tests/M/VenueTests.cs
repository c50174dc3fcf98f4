/*
 * Checks the environment that a world's layout selects, on the client and on the server. The
 * client test registers a temp folder as the "venue" catalog and hands InGameFixture a layout
 * whose default environment uses scene "Night" from it. It then waits for the built Environment
 * and reads the blended light from GlobalSettingsManager. The server test packs a layout and a
 * catalog lock into a zip served by a local BackendServer. It runs the host in server mode as a
 * child dotnet process and searches the host's console output for the scene cleaner's message.
 */
using System;
using System.Diagnostics;
using System.IO.Compression;
using System.Threading.Tasks;
using Elrenex.Backend;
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
                // The layout's Scene names key "Night" with version "venue". The alias registered
                // next makes that version name this folder, where Night.unity is written.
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
                // The layout gives no fog settings, and no FOG category is built.
                Assert.False(environment.Categories.ContainsKey(TypeEnvironment.FOG));
                var light = ClientRootLifetimeScope.Instance.Container.Resolve<GlobalSettingsManager>().GetLightSettings();
                // Each value moves halfway from the base light toward the weather's. Ambient 1 → 0
                // gives 0.5, and directional 2 → 0 gives 1. The colour #000000 → #FFFFFF gives
                // 0x80 per channel, #808080, with alpha FF in both.
                Assert.Equal(0.5f, light.AmbientIntensity, 3);
                Assert.Equal(1f, light.DirectionalLightIntensity, 3);
                Assert.Equal("#808080FF", light.AmbientColor);
            }
            finally
            {
                // Unloading the catalogs drops the "venue" alias, so later tests in the collection
                // start without it.
                loader.UnloadAllCatalogs();
            }
        });

        // J101 on the server: the host's `server` run holds EnvironmentManager in its in-game scene; the world's layout
        // (from its package) switches it to the default environment, whose scene the server clears of objects
        // without colliders (ServerSceneCleaner).
        [Fact]
        public async Task ServerClearsTheEnvironmentSceneOfTheLayout()
        {
            var folder = Directory.CreateTempSubdirectory("elrenex-m-").FullName;
            var catalog = Directory.CreateDirectory(Path.Combine(folder, "venue")).FullName;
            File.WriteAllBytes(Path.Combine(catalog, "Night.unity"), new byte[16]);
            // The zip holds the package: pack/layoutModel.json with one default environment using
            // scene "Night" from catalog "venue", and pack/catalogs-lock.json mapping that
            // catalog, for windows, to the local folder. The path is JSON-serialized so its
            // backslashes are escaped.
            using (var archive = ZipFile.Open(Path.Combine(folder, "venue.zip"), ZipArchiveMode.Create))
            {
                using (var w = new StreamWriter(archive.CreateEntry("pack/layoutModel.json").Open()))
                    w.Write(@"{ ""Environments"": [ { ""Id"": ""env-night"", ""IsDefault"": true, ""Scene"": { ""key"": ""Night"", ""version"": ""venue"" }, ""Entities"": [] } ], ""Entities"": [], ""Spawnpoints"": [] }");
                using (var w = new StreamWriter(archive.CreateEntry("pack/catalogs-lock.json").Open()))
                    w.Write(@"{ ""venue"": { ""windows"": " + System.Text.Json.JsonSerializer.Serialize(catalog) + " } }");
            }
            // The backend data lists world wvenue built from resource venue-pack version 3, whose
            // file is venue.zip in the same folder the backend serves.
            File.WriteAllText(Path.Combine(folder, "data.json"), @"{ ""unity_token"": ""local-server"",
  ""worlds"": [ { ""world_id"": ""wvenue"", ""owner_id"": ""creator"", ""template_key"": ""venue-pack"", ""template_version"": ""3"", ""metadata"": { ""name"": ""Venue"" } } ],
  ""resources"": [ { ""key"": ""venue-pack"", ""version"": ""3"", ""fileName"": ""venue.zip"" } ] }");
            await using var backend = BackendServer.Start(0, Path.Combine(folder, "data.json"), folder);

            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardOutput = true, RedirectStandardError = true };
            // The session id is the world id wvenue followed by "_1". The backend's URL is read
            // from the started server, so no port is fixed in the test.
            foreach (var a in new[] { typeof(Elrenex.Host.Program).Assembly.Location, "server", "--seconds", "6", "--backend", backend.BaseUrl, "-session", "wvenue_1" })
                start.ArgumentList.Add(a);
            using var process = Process.Start(start);
            // Standard output is read in the background while standard error is drained, so
            // neither redirected pipe fills up and blocks the child before it exits.
            var output = process.StandardOutput.ReadToEndAsync();
            await process.StandardError.ReadToEndAsync();
            await process.WaitForExitAsync();

            Assert.Contains("objects without colliders in scene 'Night'", await output);
        }
    }
}
