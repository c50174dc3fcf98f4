/*
 * Tests InteractionServiceClient against the test API. The client-side components it needs are
 * registered in the fixture's container, as the app's scopes register them. Covered: an optimistic
 * like the server keeps, a like the server refuses (rolled back, with OnLikeActionFailed raised),
 * a follow, a world invite and the trending list.
 */
using System.Linq;
using System.Threading.Tasks;
using Elrenex.Service.Interaction;
using Elrenex.Core.Networking.Checker;
using Elrenex.Core.Settings;
using Elrenex.Shared.Config.Network;
using Elrenex.Shared.DataStorage;
using Elrenex.Shared.WebSocket;
using UnityEngine;
using VContainer;
using Xunit;

namespace Elrenex.Tests.A
{
    [Collection("A")]
    public sealed class InteractionTests
    {
        // J18: a like is shown at once and kept by the server; a like the server refuses is rolled
        // back and reported; follow, invite to a world and the trending feed.
        [Fact]
        public Task J18_InteractionService() => ApiFixture.Run(async () =>
        {
            await using var f = new ApiFixture(builder =>
            {
                var holder = new GameObject("client-data");
                // Inactive, so the components below do not run Awake or OnEnable while the
                // container is still being built.
                holder.SetActive(false);
                // As ClientRootLifetimeScope registers them (and RootLifeTimeScope the network config).
                builder.RegisterComponent(holder.AddComponent<ClientDataStorage>());
                builder.RegisterComponent(holder.AddComponent<WebSocketManager>());
                builder.RegisterComponent(holder.AddComponent<GlobalSettingsManager>());
                builder.RegisterComponent(holder.AddComponent<NetworkConnectivityChecker>());
                builder.RegisterComponent(ScriptableObject.CreateInstance<ElrenexNetworkConfig>());
                // As a singleton, the Resolve call below returns the one instance whose cache and
                // events the test inspects.
                builder.Register<InteractionServiceClient>(Lifetime.Singleton);
            });
            var bob = await f.SignUpAndSignInAsync("bob@mail.test");
            await f.SignUpAndSignInAsync("ann@mail.test");
            var interactions = f.Resolve<InteractionServiceClient>();

            await interactions.ToggleLikeOptimisticAsync("world", "w-venue");
            // The cached stats show the like as soon as the toggle returns; the server query that
            // follows confirms the like was stored, with a total of one.
            Assert.True(interactions.TryGetCachedWorldStats("w-venue", out var liked) && liked.IsLiked);
            var stats = await interactions.GetWorldStatsAsync("w-venue");
            Assert.Equal(1, stats.Data.TotalLikes);

            string failed = null;
            interactions.OnLikeActionFailed += (type, id) => failed = id;
            // For this world the test expects failure, not success: the handler must get this id,
            // and the cache must still hold an entry whose IsLiked is back to false.
            await interactions.ToggleLikeOptimisticAsync("world", "w-missing");
            Assert.Equal("w-missing", failed);
            Assert.True(interactions.TryGetCachedWorldStats("w-missing", out var rolledBack));
            Assert.False(rolledBack.IsLiked);

            Assert.True((await interactions.FollowAsync(bob)).IsSuccess);
            // Bob's id is the target of both the follow and the invite, which are made after the
            // second account has signed up. His follower count must then be exactly one.
            Assert.Equal(1, (await interactions.GetFollowCountAsync(bob)).Data.FollowerCount);
            Assert.True((await interactions.InviteUserToWorldAsync(bob, "w-venue_Europe_1", "Neon Venue")).IsSuccess);
            // The first trending entry must be w-venue, the world liked earlier in this test.
            Assert.Equal("w-venue", (await interactions.GetTrendingWorldsAsync()).Data.Data.First().WorldId);
        });
    }
}
