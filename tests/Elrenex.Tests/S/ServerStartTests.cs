using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Elrenex.Backend;
using Elrenex.Features.Server.Fusion.Runner;
using Xunit;

namespace Elrenex.Tests.S
{
    /// <summary>
    /// J02: the host's `server` command with -session &lt;world&gt;_1 against the backend stand-in. ServerRunner reads
    /// the session from the process's command line (DedicatedServerConfig), so the host runs as a child process.
    /// </summary>
    public class ServerStartTests
    {
        const string Data = @"{ ""unity_token"": ""local-server"",
  ""worlds"": [
    { ""world_id"": ""wvenue"", ""owner_id"": ""creator"", ""template_key"": ""venue-pack"", ""template_version"": ""3"", ""metadata"": { ""name"": ""Venue"" } },
    { ""world_id"": ""wbare"", ""owner_id"": ""creator"", ""metadata"": { ""name"": ""No layout"" } } ],
  ""resources"": [ { ""key"": ""venue-pack"", ""version"": ""3"", ""fileName"": ""venue.zip"" } ] }";

        [Theory]
        [InlineData("wvenue_1", "start_world_success")]
        [InlineData("wbare_1", "shutdown_world")]
        public async Task Server_start_reports_to_the_service(string session, string method)
        {
            var folder = Directory.CreateTempSubdirectory("elrenex-s-").FullName;
            File.WriteAllText(Path.Combine(folder, "data.json"), Data);
            await using var backend = BackendServer.Start(0, Path.Combine(folder, "data.json"), folder);

            var host = typeof(Elrenex.Host.Program).Assembly.Location;
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var a in new[] { host, "server", "--seconds", "4", "--backend", backend.BaseUrl, "-session", session })
                start.ArgumentList.Add(a);
            using var process = Process.Start(start);
            var output = process.StandardOutput.ReadToEndAsync();
            await process.StandardError.ReadToEndAsync();
            await process.WaitForExitAsync();

            // The room's users manager (J83) reports the CCU on its own timer: only the runner's reports count here.
            var calls = backend.RpcCalls.Where(c => (string)c["method"] != "vrworld_ccu").ToList();
            Assert.True(calls.Count == 1, $"{typeof(ServerRunner).Name} sent {calls.Count} calls:\n{await output}");
            Assert.Equal(method, (string)calls[0]["method"]);
            Assert.Equal(session, (string)calls[0]["params"]["worldId"]);
            Assert.True((bool)calls[0]["params"]["success"]);
        }
    }
}
