using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading.Tasks;
using Elrenex.Api.Id.Types;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Core.Networking.GraphQL;
using Elrenex.Shared.Utils;
using Newtonsoft.Json;
using Xunit;

namespace Elrenex.Tests.A
{
    [Collection("A")]
    public sealed class SignInTests
    {
        private static string Subject(string token) => new JwtSecurityTokenHandler().ReadJwtToken(token).Subject;

        // J10: a wrong password is refused with the server's message; the right one stores the token
        // and every request helper carries it (the world detail route needs the bearer token).
        [Fact]
        public Task J10_SignInWithEmailAndPassword() => ApiFixture.Run(async () =>
        {
            await using var f = new ApiFixture();
            await f.Api.IdPublicApiClient.CreateUser(new CreateUser { email = "ann@mail.test", firstName = "Ann", lastName = "Lee", gender = "OTHER", password = "password123" });

            var (refused, reason) = await f.Api.FetchTokenRequestAsync("ann@mail.test", "wrong-password");
            Assert.Null(refused);
            Assert.Equal("Invalid email or password.", reason);

            var (token, error) = await f.Api.FetchTokenRequestAsync("ann@mail.test", "password123");
            Assert.Null(error);
            Assert.Equal(token, (await f.Api.TokenStorage.LoadAsync()).AccessToken);
            var world = await f.Resolve<Elrenex.Service.Worlds.WorldServiceClient>().GetWorldByID("w-venue");
            Assert.Equal("Neon Venue", world.Metadata.Name);
        });

        // J11: the guest grant gives this device its guest account; check_login gives the device's
        // last session back; a device that never signed in gets an error.
        [Fact]
        public Task J11_GuestAndAutoLogin() => ApiFixture.Run(async () =>
        {
            await using var f = new ApiFixture();
            var (guest, guestError) = await f.Api.FetchTokenRequestAsync(string.Empty, string.Empty, "guest", 2, true);
            Assert.Null(guestError);
            var (again, _) = await f.Api.FetchTokenRequestAsync(string.Empty, string.Empty, "guest", 2, true);
            Assert.Equal(Subject(guest), Subject(again));

            var (auto, autoError) = await f.Api.FetchTokenRequestAsync(string.Empty, string.Empty, "check_login", 2, true);
            Assert.Null(autoError);
            Assert.Equal(Subject(guest), Subject(auto));

            Constant.SetDeviceId(Guid.NewGuid().ToString());
            var (none, noneError) = await f.Api.FetchTokenRequestAsync(string.Empty, string.Empty, "check_login", 2, true);
            Assert.Null(none);
            Assert.Equal("No signed-in session for this device.", noneError);
        });

        // J13: sign-up with bad fields returns the field errors; a good one creates the account;
        // forgot password is accepted for a known email only.
        [Fact]
        public Task J13_SignUpAndForgotPassword() => ApiFixture.Run(async () =>
        {
            await using var f = new ApiFixture();
            var ex = await Assert.ThrowsAsync<GraphQLException>(() => f.Api.IdPublicApiClient.CreateUser(
                new CreateUser { email = "not-an-email", firstName = "Ann", lastName = "Lee", gender = "OTHER", password = "short" }));
            var errors = ErrorResponseSerializer.Deserialize(ErrorResponseSerializer.Serialize(ex));
            Assert.Equal(new[] { "email", "password" }, errors.Errors[0].Extensions.Details.Select(d => d.Property));

            var user = await f.Api.IdPublicApiClient.CreateUser(new CreateUser { email = "ann@mail.test", firstName = "Ann", lastName = "Lee", gender = "OTHER", password = "password123" });
            Assert.Equal("ann@mail.test", user.email);
            Assert.True((await f.Api.IdPublicApiClient.ForgotPassword(new ForgotPasswordInput { email = "ann@mail.test" })).Success);
            Assert.False((await f.Api.IdPublicApiClient.ForgotPassword(new ForgotPasswordInput { email = "nobody@mail.test" })).Success);
        });

        // J14: a refresh token gives a new token (a bad one is refused); a token that is about to
        // expire is refreshed by the interceptor before a call; logout clears the storage.
        [Fact]
        public Task J14_RefreshAndLogout() => ApiFixture.Run(async () =>
        {
            await using var f = new ApiFixture();
            f.Backend.TokenLifetime = TimeSpan.FromSeconds(30);
            var me = await f.SignUpAndSignInAsync("ann@mail.test");
            var stored = await f.Api.TokenStorage.LoadAsync();

            var (bad, badError) = await f.Api.FetchRefreshTokenAsync("not-a-refresh-token");
            Assert.Null(bad);
            Assert.Equal("Invalid refresh token.", badError);
            var (fresh, error) = await f.Api.FetchRefreshTokenAsync(stored.RefreshToken);
            Assert.Null(error);
            Assert.Equal(me, Subject(fresh));

            var before = (await f.Api.TokenStorage.LoadAsync()).AccessToken;
            await f.Api.User.GetUserHomeWorld();
            Assert.NotEqual(before, (await f.Api.TokenStorage.LoadAsync()).AccessToken);

            await f.Api.LogoutFromCurrentSession();
            Assert.Null(await f.Api.TokenStorage.LoadAsync());
        });

        // J14: after the expired token is refreshed, the auth requests (logout) carry the new one.
        [Fact]
        public Task J14_RefreshedTokenReachesTheAuthRequests() => ApiFixture.Run(async () =>
        {
            await using var f = new ApiFixture();
            f.Backend.TokenLifetime = TimeSpan.FromSeconds(-1);
            await f.SignUpAndSignInAsync("ann@mail.test");
            f.Backend.TokenLifetime = TimeSpan.FromHours(1);

            await f.Api.FetchRefreshTokenAsync((await f.Api.TokenStorage.LoadAsync()).RefreshToken);

            Assert.Contains("\"success\":true", await f.Api.AuthRequest.GetAsync("/logout"));
        });
    }
}
