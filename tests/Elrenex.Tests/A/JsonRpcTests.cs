using System.Linq;
using System.Threading.Tasks;
using Elrenex.Core.Networking.JsonRpc;
using Xunit;

namespace Elrenex.Tests.A
{
    [Collection("A")]
    public sealed class JsonRpcTests
    {
        // The dedicated server's JSON-RPC client (built as RootLifeTimeScope builds it, with port
        // 5001 unless the URL names one) reaches the master server, which keeps the call; with no
        // server listening the call gives null.
        [Fact]
        public Task CallsReachTheMasterServer() => ApiFixture.Run(async () =>
        {
            await using var f = new ApiFixture();
            var client = new JsonRpcClient(f.Backend.BaseUrl + "/rpc", 5001);
            var reply = await client.SendJsonRpc("start_world_success", new { worldId = "w-venue_Europe_1", success = true, playerCount = 0 });
            Assert.Contains("\"success\":true", reply);
            var call = f.Backend.RpcCalls.Single();
            Assert.Equal("start_world_success", (string)call["method"]);
            Assert.Equal("w-venue_Europe_1", (string)call["params"]["worldId"]);

            Assert.Equal("http://127.0.0.1:5001/", new JsonRpcClient("http://127.0.0.1", 5001).Endpoint);
            await f.Backend.DisposeAsync();
            Assert.Null(await client.SendJsonRpc("shutdown_world", new { success = true }));
        });
    }
}
