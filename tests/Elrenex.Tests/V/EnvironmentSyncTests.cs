using System.Collections.Generic;
using System.Threading.Tasks;
using Elrenex.Features.Server.Sync;
using Elrenex.Features.Server.Sync.Environment;
using Elrenex.Shared.Datas;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace Elrenex.Tests.V
{
    /// <summary>J86 environment sync: the layout's environment is spawned from the host's prefab; a DJ environment
    /// message turns it on at the hour it names (night turns the bloom up, the sun follows the hour), and a message for
    /// another environment turns it off.</summary>
    public class EnvironmentSyncTests
    {
        [Fact]
        public async Task J86_environment_message_sets_the_hour_and_night_bloom_and_another_environment_turns_it_off()
        {
            using var server = await ServerSession.Start("wvenue_1");
            ServerSession.OnLoaded(new RoomLayoutData { Environments = new List<EnvironmentData> { new EnvironmentData { Id = "day" } }, Entities = new List<EntityData>() });
            var environments = Object.FindAnyObjectByType<EnvironmentEventManager>(FindObjectsInactive.Include);
            var environment = Assert.Single(environments.GetEnvironmentResources());
            var bloom = environment.GetComponentInChildren<Volume>(true).profile.TryGet<Bloom>(out var b) ? b : null;
            var sun = environment.GetComponentInChildren<Light>(true);
            var visual = environment.transform.Find("_visualEnviroment").gameObject;
            // The hour the authority starts at (8) is applied at spawn, before any message.
            Assert.True(Quaternion.Angle(Quaternion.Euler(8 * 15f - 90f, 0, 0), sun.transform.rotation) < 0.01f);

            environments.OnReceivedMessage(new EnvironmentEventMessageData { environmentId = "day", changeByRPC = true, currentTime = 20 });
            for (var i = 0; i < 3; i++) EngineLoop.Tick();
            Assert.True(environment.IsOn);
            Assert.True(visual.activeSelf);
            Assert.Equal(1f, bloom.intensity.value);
            Assert.True(Quaternion.Angle(Quaternion.Euler(20 * 15f - 90f, 0, 0), sun.transform.rotation) < 0.01f);

            environments.OnReceivedMessage(new EnvironmentEventMessageData { environmentId = "day", changeByRPC = true, currentTime = 10 });
            for (var i = 0; i < 3; i++) EngineLoop.Tick();
            Assert.Equal(0f, bloom.intensity.value);

            environments.OnReceivedMessage(new EnvironmentEventMessageData { environmentId = "other" });
            for (var i = 0; i < 3; i++) EngineLoop.Tick();
            Assert.False(environment.IsOn);
            Assert.False(visual.activeSelf);
            Assert.True(server.Errors.Count == 0, string.Join("\n---\n", server.Errors));
        }
    }
}
