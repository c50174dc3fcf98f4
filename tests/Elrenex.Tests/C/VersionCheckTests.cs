using System;
using System.Text;
using System.Threading.Tasks;
using Elrenex.Features.CLIENT.Version;
using Elrenex.Host;
using Elrenex.Shared.Config.Network;
using Elrenex.Tests.D;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.C
{
    public sealed class VersionCheckTests
    {
        private static async Task<(VersionCheckerStatus, string)> Check(LocalFileServer server, string json)
        {
            // A file name of its own per case, so one case never reads another's cached copy.
            var url = server.Add($"version-{Guid.NewGuid():N}.json", Encoding.UTF8.GetBytes(json));
            var config = ScriptableObject.CreateInstance<ElrenexNetworkConfig>();
            config.VersionInfoURL = url;
            var checker = new GameObject("version").AddComponent<VersionChecker>();
            try
            {
                SceneBuilder.Set(checker, "_elrenexNetworkConfig", config);
                return await checker.CheckVersion();
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(checker.gameObject);
            }
        }

        // J65: the remote version file decides between go-ahead, maintenance and a required update; a file that
        // cannot be read is reported as such.
        [Fact]
        public Task VersionFileGatesTheIntro() => Elrenex.Tests.A.ApiFixture.Run(async () =>
        {
            EngineLoop.Reset();
            using var server = new LocalFileServer();
            var current = Application.version;

            Assert.Equal((VersionCheckerStatus.OK, string.Empty),
                await Check(server, $"{{\"minVersion\":\"{current}\",\"maintenanceMode\":false}}"));
            Assert.Equal((VersionCheckerStatus.MAINTENANCE, "Back at noon"),
                await Check(server, "{\"minVersion\":\"0.0.1\",\"maintenanceMode\":true,\"maintenanceMessage\":\"Back at noon\"}"));
            Assert.Equal(VersionCheckerStatus.NEED_UPDATE,
                (await Check(server, "{\"minVersion\":\"999.0.0\",\"maintenanceMode\":false}")).Item1);
            Assert.Equal(VersionCheckerStatus.FAIL_TO_READ, (await Check(server, "not json")).Item1);
        });
    }
}
