using System;
using System.Threading.Tasks;
using Elrenex.Features.Server.Sync;
using Elrenex.Features.Server.Sync.ChildComponent;
using Elrenex.Features.Server.Sync.ChildComponent.Event;
using Fusion;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.V
{
    /// <summary>J84 child component sync: a light's raw component JSON becomes networked state and is applied to the visual.</summary>
    public class ChildComponentSyncTests
    {
        private class Room : ParentSyncObjectController
        {
            public void ShowVisual(GameObject visual) => SetupVisual(visual);
        }

        [Fact]
        public async Task J84_light_component_json_reaches_the_networked_state_and_the_light_on_the_visual()
        {
            EngineLoop.Reset();
            var runner = new GameObject("Runner").AddComponent<NetworkRunner>();
            await runner.StartGame(new StartGameArgs { GameMode = GameMode.Host, SessionName = "child-" + Guid.NewGuid() });
            var room = new GameObject("Room").AddComponent<Room>();
            room.numberComponent = 1;

            var prefab = new GameObject("LightProperty");
            prefab.AddComponent<NetworkObject>();
            prefab.AddComponent<LightComponentEventController>();
            prefab.AddComponent<LightComponentController>();
            prefab.AddComponent<LightComponentNetworkSync>();
            var raw = JObject.Parse(@"{ ""id"": ""light-1"", ""isOn"": true, ""lightType"": ""Spot"", ""intensity"": 2.5,
                ""color"": { ""r"": 1, ""g"": 0, ""b"": 0, ""a"": 1 }, ""range"": 8, ""falloff"": 1, ""spotAngle"": 40 }");
            var light = runner.Spawn(prefab, onBeforeSpawned: (_, o) =>
            {
                o.transform.SetParent(room.transform);
                var sync = o.GetComponent<LightComponentNetworkSync>();
                sync.Id = raw.Value<string>("id");
                sync.ComponentRawData = raw;
            }).GetComponent<LightComponentNetworkSync>();

            Assert.True(light.IsOn);
            Assert.Equal(2.5f, light.Intensity);
            // As on the server, the visual is downloaded after the components are in.
            var visual = new GameObject("Model");
            room.ShowVisual(visual);
            var applied = visual.GetComponent<Light>();
            Assert.NotNull(applied);
            Assert.True(applied.enabled);
            Assert.Equal(LightType.Spot, applied.type);
            Assert.Equal(2.5f, applied.intensity);
            Assert.Equal(40f, applied.spotAngle);
            await runner.Shutdown();
        }
    }
}
