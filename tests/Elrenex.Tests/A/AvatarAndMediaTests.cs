using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Elrenex.Core.Networking.GraphQL;
using Elrenex.Service.Avatar.Types;
using Elrenex.Service.Worlds;
using Elrenex.Shared.Utils;
using Xunit;

namespace Elrenex.Tests.A
{
    [Collection("A")]
    public sealed class AvatarAndMediaTests
    {
        // J20: featured avatars, detail (an unknown id is NOT_FOUND), select (event raised, current
        // avatar on the server), share to an existing user only.
        [Fact]
        public Task J20_AvatarService() => ApiFixture.Run(async () =>
        {
            await using var f = new ApiFixture();
            await f.SignUpAndSignInAsync("ann@mail.test");
            var avatars = f.Api.AvatarServiceClient;

            Assert.Equal("av-1", (await avatars.GetFeatureAvatars()).Single().id);
            var cat = await avatars.GetAvatarDetailAsync("av-2");
            Assert.Equal("http://cdn/cat.glb", cat.versions[0].prefabUrl);
            var missing = await Assert.ThrowsAsync<GraphQLException>(() => avatars.GetAvatarDetailAsync("av-none"));
            Assert.Contains("NOT_FOUND", missing.Message);

            AvatarVersionsResponse used = null;
            avatars.OnActionUsedAvatar += a => used = a;
            Assert.True(await avatars.SelectAvatarAsync(cat));
            Assert.Same(cat, used);
            Assert.Equal("av-2", (await avatars.GetCurrentAvatarAsync()).id);

            var bob = new JwtSecurityTokenHandler().ReadJwtToken(await f.OtherDeviceSignInAsync("bob@mail.test")).Subject;
            Assert.True(await avatars.ShareAvatarAsync("av-2", bob));
            Assert.False(await avatars.ShareAvatarAsync("av-2", "nobody"));
        });

        // J22: a media id gives its signed URL; a resource key and version give URL and file name,
        // and the URL serves the file; an unknown version gives null.
        [Fact]
        public Task J22_MediaAndResourceUrls() => ApiFixture.Run(async () =>
        {
            await using var f = new ApiFixture();
            await f.SignUpAndSignInAsync("ann@mail.test");
            File.WriteAllText(Path.Combine(f.Folder, "venue.zip"), "package");

            Assert.StartsWith(f.Backend.BaseUrl + "/files/song.mp3?signature=", await f.Api.GetAudioVideoUrlById(12));
            var resource = await f.Api.ApiResourcesService.GetResourceUrl("venue-pack", "3");
            Assert.Equal("venue.zip", resource.Metadata.FileName);
            using (var http = new HttpClient()) Assert.Equal("package", await http.GetStringAsync(resource.Url));
            Assert.Null(await f.Api.ApiResourcesService.GetResourceUrl("venue-pack", "99"));
        });

        // J23: the region, a join that gives the world's session (joined again through the
        // session), the join state; an unknown world is refused; the GraphQL join leaves the session
        // to match_found.
        [Fact]
        public Task J23_MasterServer() => ApiFixture.Run(async () =>
        {
            await using var f = new ApiFixture();
            await f.SignUpAndSignInAsync("ann@mail.test");
            var master = f.Api.MasterServerServiceClient;

            Assert.Equal("Europe", (await f.Api.MasterServerRegion.GetCountryAsync()).region);
            var join = await master.JoinWorldAsync("", "w-venue");
            Assert.Equal("w-venue_Europe_1", join.vrWorldSession);
            Assert.Equal("w-venue", GlobalHelper.GetWorldId(join.vrWorldSession));
            Assert.Equal("w-venue", (await master.JoinWorldViaSessionAsync(join.vrWorldSession)).worldId);
            Assert.Equal("matched", (await master.GetJoinWorldInfoAsync()).status);

            var refused = await master.JoinWorldAsync("", "w-missing");
            Assert.Equal("WORLD_NOT_FOUND", refused.errorCode);
            Assert.True(string.IsNullOrEmpty(refused.vrWorldSession));
            Assert.Equal("", (await f.Api.MasterServerJoinWorld.JoinWorldAsync("Europe", "w-park")).vrWorldSession);
        });

        // J24: each signed-in user has a cache scope of their own (switching user hides the other's
        // entries, switching back shows them); clearing the session cache (logout) empties it.
        [Fact]
        public Task J24_PerUserCacheScope() => ApiFixture.Run(async () =>
        {
            await using var f = new ApiFixture();
            var worlds = f.Resolve<WorldServiceClient>();
            await f.SignUpAndSignInAsync("ann@mail.test");
            await worlds.GetWorldByID("w-venue");
            Assert.True(worlds.TryGetCachedWorldById("w-venue", out _));

            await f.SignUpAndSignInAsync("bob@mail.test");
            Assert.False(worlds.TryGetCachedWorldById("w-venue", out _));
            await f.SignInAsync("ann@mail.test");
            Assert.True(worlds.TryGetCachedWorldById("w-venue", out _));

            worlds.ClearSessionCache();
            Assert.False(worlds.TryGetCachedWorldById("w-venue", out _));
        });
    }
}
