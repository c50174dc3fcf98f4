using System.Linq;
using System.Threading.Tasks;
using Elrenex.Service.Worlds;
using Elrenex.Shared.Datas;
using Newtonsoft.Json;
using Xunit;

namespace Elrenex.Tests.A
{
    [Collection("A")]
    public sealed class WorldCacheTests
    {
        // A list kept on disk by an earlier client is served at once as stale and fetched again:
        // the caller gets the kept list, then the new one through onRevalidated.
        [Fact]
        public Task StaleListFromDiskIsServedThenRevalidated() => ApiFixture.Run(async () =>
        {
            await using var f = new ApiFixture();
            var me = await f.SignUpAndSignInAsync("ann@mail.test");
            var first = new WorldServiceClient();
            first.Construct(f.Api);
            first.SetUserSession(me);
            Assert.Equal(new[] { "w-venue", "w-park" }, (await first.GetTopTrendingWorldsAsync()).Items.Select(w => w.WorldId));
            first.Dispose();

            await f.PostAsUserAsync("/profile-api/interaction/likes", (await f.Api.TokenStorage.LoadAsync()).AccessToken,
                JsonConvert.SerializeObject(new { entity_type = "world", entity_id = "w-park" }));
            var second = new WorldServiceClient();
            second.Construct(f.Api);
            second.SetUserSession(me);
            var revalidated = new TaskCompletionSource<WorldListResult>();
            var served = await second.GetTopTrendingWorldsAsync(onRevalidated: fresh => revalidated.TrySetResult(fresh));
            Assert.Equal(new[] { "w-venue", "w-park" }, served.Items.Select(w => w.WorldId));
            var fresh = await revalidated.Task.WaitAsync(System.TimeSpan.FromSeconds(5));
            Assert.Equal(new[] { "w-park", "w-venue" }, fresh.Items.Select(w => w.WorldId));
            second.Dispose();
        });

        // With the backend gone a list call gives an empty list, not null.
        [Fact]
        public Task UnreachableBackendGivesEmptyList() => ApiFixture.Run(async () =>
        {
            await using var f = new ApiFixture();
            await f.SignUpAndSignInAsync("ann@mail.test");
            var worlds = f.Resolve<WorldServiceClient>();
            await f.Backend.DisposeAsync();

            var result = await worlds.GetRecommendWorldsAsync();
            Assert.Empty(result.Items);
        });
    }
}
