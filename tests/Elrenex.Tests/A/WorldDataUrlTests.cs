/*
 * Checks that the world-data helper, injected by hand with the fixture's signed-in API and a
 * network config, gets a world's package link and stage-light layout link from the backend. A
 * stage world gives both links, a non-stage world an empty layout, and after logout the server
 * path still reads the package.
 */
using System.Threading.Tasks;
using Elrenex.Service.Worlds;
using Elrenex.Shared.Config.Network;
using UnityEngine;
using VContainer;
using Xunit;

namespace Elrenex.Tests.A
{
    [Collection("A")]
    public sealed class WorldDataUrlTests
    {
        // J21: a stage world gives its package link and its stage-light layout link; a world that is
        // not a stage world gives no layout link; the dedicated server reads the public route with
        // its X-Unity-Token.
        [Fact]
        public Task J21_WorldDataUrl() => ApiFixture.Run(async () =>
        {
            await using var f = new ApiFixture();
            await f.SignUpAndSignInAsync("ann@mail.test");
            var holder = new GameObject("vr-world-api");
            // Unity calls no Awake on an inactive object, so the helper stays unstarted until it
            // is injected.
            holder.SetActive(false);
            var helper = holder.AddComponent<VrWorldApiHelper>();
            var config = ScriptableObject.CreateInstance<ElrenexNetworkConfig>();
            config.ApiHelperConfig = new ApiHelperConfig { Default_X_unity_token = "server-token" };
            var builder = new ContainerBuilder();
            builder.RegisterInstance(config);
            builder.RegisterInstance(f.Api);
            // Inject fills the helper's injected members from the two registered instances only.
            builder.Build().Inject(helper);

            var (package, layout) = await helper.GetWorldDataURL("w-venue");
            Assert.StartsWith(f.Backend.BaseUrl + "/files/venue.zip", package);
            Assert.StartsWith(f.Backend.BaseUrl + "/files/lights.json", layout);
            Assert.Equal("creator", helper.OwnerId);

            var (park, parkLayout) = await helper.GetWorldDataURL("w-park");
            Assert.StartsWith(f.Backend.BaseUrl + "/files/park.zip", park);
            Assert.Equal(string.Empty, parkLayout);

            // Logout clears the stored token, so the next call can only succeed through the
            // server's X-Unity-Token.
            await f.Api.LogoutFromCurrentSession();
            var (serverPackage, _) = await helper.GetWorldDataURL("w-venue", isServer: true);
            Assert.StartsWith(f.Backend.BaseUrl + "/files/venue.zip", serverPackage);
        });
    }
}
