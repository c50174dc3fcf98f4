/*
 * Tests device-code sign-in from end to end. The test asks the API for a device code and checks
 * that polling first reports authorization_pending. It then connects a WebSocketManager with the
 * user code and an auth_success handler; the manager is built by hand and injected through a
 * VContainer container. A second account signs in and approves the code, and the test checks that
 * both the socket message and the next poll carry a token for that account. Tokens are compared by
 * their JWT subject, not their text.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading.Tasks;
using Elrenex.Core.Networking.Checker;
using Elrenex.Shared.Config.Network;
using Elrenex.Shared.WebSocket;
using Newtonsoft.Json;
using UnityEngine;
using VContainer;
using Xunit;

namespace Elrenex.Tests.A
{
    [Collection("A")]
    public sealed class DeviceCodeTests
    {
        /// <summary>
        /// ReadJwtToken only parses the token and does not check its signature. Taking the sub
        /// claim lets two tokens issued at different times be matched by user.
        /// </summary>
        private static string Subject(string token) => new JwtSecurityTokenHandler().ReadJwtToken(token).Subject;

        // J12: the device code is shown; the socket that waits with the user code gets auth_success
        // when a signed-in device approves it, and polling gives the token (pending before).
        [Fact]
        public Task J12_DeviceCodeLogin() => ApiFixture.Run(async () =>
        {
            await using var f = new ApiFixture();
            var code = await f.Api.RequestDeviceAuthorizationAsync();
            // In the form the login panel's six code slots show.
            Assert.Equal(6, code.user_code.Length);
            var pending = await Assert.ThrowsAsync<Exception>(() => f.Api.RequestTokenByDeviceCodeAsync(code.device_code));
            Assert.Equal("authorization_pending", pending.Message);

            var holder = new GameObject("socket");
            // Components added to an inactive GameObject do not get Awake or OnEnable, so the
            // socket manager gets its dependencies only through the Inject call below.
            holder.SetActive(false);
            var sockets = holder.AddComponent<WebSocketManager>();
            var builder = new ContainerBuilder();
            builder.RegisterInstance(f.Api);
            builder.RegisterInstance(ScriptableObject.CreateInstance<ElrenexNetworkConfig>());
            builder.RegisterInstance(holder.AddComponent<NetworkConnectivityChecker>());
            // Inject fills the manager from the three registered instances: the API, a fresh
            // network config and the connectivity checker. It runs before the connection is
            // opened.
            builder.Build().Inject(sockets);
            var received = new ConcurrentQueue<string>();
            Assert.True(await sockets.ConnectWithHandlersAsync("x-device", code.user_code,
                new Dictionary<string, Action<string>> { { "auth_success", received.Enqueue } }));

            var phoneToken = await f.OtherDeviceSignInAsync("phone@mail.test");
            await f.PostAsUserAsync("/sso/device/approve", phoneToken, JsonConvert.SerializeObject(new { user_code = code.user_code }));
            // The auth_success handler can run after the approve call has returned, so the test
            // waits for the queue to fill; Single then also checks that exactly one message
            // arrived.
            await ApiFixture.WaitUntil(() => !received.IsEmpty);
            var message = JsonConvert.DeserializeObject<AuthDeviceResponse>(received.Single());
            Assert.True(message.wraperData.data.success);
            Assert.Equal(Subject(phoneToken), Subject(message.wraperData.data.token.id_token));

            // The same device code that threw authorization_pending before the approval now
            // returns a token for the approving account.
            var polled = await f.Api.RequestTokenByDeviceCodeAsync(code.device_code);
            Assert.Equal(Subject(phoneToken), Subject(polled.id_token));
            sockets.CloseConnection();
        });
    }
}
