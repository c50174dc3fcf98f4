using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Elrenex.Features.Server.Sync;
using Elrenex.Features.Server.Sync.ChildComponent;
using Elrenex.Features.Server.Sync.Environment;
using Elrenex.Shared.Datas;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.V
{
    /// <summary>J81 build the networked room: a loaded layout makes the host's ServerSpawner spawn each root entity and its component objects under it, and an object per environment.</summary>
    public class RoomBuildTests
    {
        [Fact]
        public async Task J81_loaded_layout_spawns_root_objects_with_their_component_children()
        {
            using var server = await ServerSession.Start("wvenue_1");
            var runner = server.Runner;
            var layout = new RoomLayoutData
            {
                Environments = new List<EnvironmentData> { new EnvironmentData { Id = "day" } },
                Spawnpoints = new List<Vector3> { new Vector3(1, 0, 1) },
                Entities = new List<EntityData>
                {
                    new EntityData { Id = "e1", Name = "Stage", Resource = new ResourceData { key = "props", type = "prefab", version = "1" },
                        Components = new[] { JObject.Parse(@"{ ""$type"": ""Elrenex.Core.Component.Transform, Elrenex.Core"", ""id"": ""c1"",
                               ""inboundMessageHandler"": { ""records"": [] }, ""outboundMessageHandler"": { ""records"": [] } }"),
                                             JObject.Parse(@"{ ""$type"": ""Elrenex.Core.Component.Unknown, Elrenex.Core"", ""id"": ""c2"" }") } },
                }
            };
            ServerSession.OnLoaded(layout);

            var root = UnityEngine.Object.FindObjectsOfType<ParentSyncObjectController>().Single(p => p.Object.Runner == runner);
            Assert.Equal("e1", root.NetworkedSceneObject.id.ToString());
            var child = Assert.Single(root.GetComponentsInChildren<TransformObjectNetworkSync>());
            Assert.Equal("c1", child.Id);
            Assert.Same(runner, child.Object.Runner);
            // Each environment gets its object, which DJ environment messages reach.
            var environments = UnityEngine.Object.FindAnyObjectByType<EnvironmentEventManager>(FindObjectsInactive.Include).GetEnvironmentResources();
            Assert.Equal("day", typeof(EnvironmentObjectController).GetProperty("EnvironmentId", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(Assert.Single(environments)).ToString());
        }
    }
}
