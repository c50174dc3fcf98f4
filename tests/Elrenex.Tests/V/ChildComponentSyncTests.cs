/*
 * Tests child component sync on a live Fusion runner. The first test spawns a light-component
 * prefab, fills its sync component with an id and raw JSON before the spawn, and checks that the
 * networked fields took the JSON values. It then attaches a visual through the parent controller
 * and checks the Unity Light on that visual. The second test starts a server session whose layout
 * holds one moving entity. It sends that entity a stop message, drives frames through EngineLoop
 * past the movement's start wait, and checks that the spline follower stayed off and the object
 * did not move.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dreamteck.Splines;
using Elrenex.Features.Server.Sync;
using Elrenex.Features.Server.Sync.ChildComponent;
using Elrenex.Features.Server.Sync.ChildComponent.Event;
using Elrenex.Features.Sync.Event;
using Elrenex.Shared.Datas;
using Fusion;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.V
{
    /// <summary>J84 child component sync: a light's raw component JSON becomes networked state and is applied to the visual;
    /// a movement stopped while it waits to start stays still.</summary>
    public class ChildComponentSyncTests
    {
        /// <summary>
        /// Subclass whose only job is to expose SetupVisual to the test, so a visual can be
        /// attached the same way the controller attaches it once its components are in.
        /// </summary>
        private class Room : ParentSyncObjectController
        {
            public void ShowVisual(GameObject visual) => SetupVisual(visual);
        }

        [Fact]
        public async Task J84_light_component_json_reaches_the_networked_state_and_the_light_on_the_visual()
        {
            // Starts from a reset engine loop, so frames or state left by earlier tests do not
            // leak into this one.
            EngineLoop.Reset();
            var runner = new GameObject("Runner").AddComponent<NetworkRunner>();
            // A fresh session name on every run keeps this host from meeting a session left over
            // from another test.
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
            // onBeforeSpawned runs before the object is spawned. Parenting it and setting Id and
            // ComponentRawData here means the sync component already has them when it spawns,
            // which the assertions right after Spawn depend on.
            var light = runner.Spawn(prefab, onBeforeSpawned: (_, o) =>
            {
                o.transform.SetParent(room.transform);
                var sync = o.GetComponent<LightComponentNetworkSync>();
                sync.Id = raw.Value<string>("id");
                sync.ComponentRawData = raw;
            }).GetComponent<LightComponentNetworkSync>();

            // The expected values come from the raw JSON: "isOn": true and "intensity": 2.5.
            Assert.True(light.IsOn);
            Assert.Equal(2.5f, light.Intensity);
            // As on the server, the visual is downloaded after the components are in.
            var visual = new GameObject("Model");
            room.ShowVisual(visual);
            // The Light is looked for on the visual, not on the prefab. Its type, intensity and
            // spot angle must match the JSON values Spot, 2.5 and 40.
            var applied = visual.GetComponent<Light>();
            Assert.NotNull(applied);
            Assert.True(applied.enabled);
            Assert.Equal(LightType.Spot, applied.type);
            Assert.Equal(2.5f, applied.intensity);
            Assert.Equal(40f, applied.spotAngle);
            // Shuts the runner down so it does not stay live into later tests.
            await runner.Shutdown();
        }

        [Fact]
        public async Task J84_a_movement_stopped_during_its_start_wait_does_not_move_after_the_wait()
        {
            // The using declaration disposes the server session when the test ends, even if an
            // assertion fails.
            using var server = await ServerSession.Start("wvenue_1");
            // Feeds a layout with no environments and only the mover entity, as if the world
            // package had just been loaded.
            ServerSession.OnLoaded(new RoomLayoutData { Environments = new List<EnvironmentData>(), Entities = new List<EntityData> { Mover() } });
            // Filtering by runner ignores controllers from other sessions still in the scene.
            // Single throws unless exactly one remains.
            var mover = UnityEngine.Object.FindObjectsOfType<ParentSyncObjectController>().Single(p => p.Object.Runner == server.Runner);
            var follower = mover.GetComponent<SplineFollower>();
            var start = mover.transform.position;
            // Addresses entity e1 and its movement component m-e1 with the stop trigger. It is
            // sent before any frame runs, so the 0.5 s timeWait is still pending.
            mover.ParentObjectEventController.SendMessage(new EventMessageData
                { ParentNetworkIdToReceive = "e1", ComponentNetworkIdToReceive = "m-e1", TriggerCondition = "OnTriggerStop" });
            // Two seconds of frames: the half-second wait the path started with runs out while the movement is stopped.
            for (var i = 0; i < 20; i++) EngineLoop.Tick(0.1f);
            // Both checks together show that the stop held after the wait ran out: the follower is
            // off and the position is unchanged.
            Assert.False(follower.follow);
            Assert.Equal(start, mover.transform.position);
            // Any error the session collected fails the test, with all errors joined into the
            // failure message.
            Assert.True(server.Errors.Count == 0, string.Join("\n---\n", server.Errors));
        }

        /// <summary>An object that follows a two-point path, on, after waiting half a second.</summary>
        static EntityData Mover()
        {
            var mover = RoomBuildTests.Entity("e1", "Mover", "");
            // Appends a movement component: a two-point path at z 5 and z 10, speed 2 and a 0.5 s
            // wait. Its handler records are empty, so only the built-in trigger names (such as
            // OnTriggerStop) reach it.
            mover.Components = mover.Components.Append(JObject.Parse(@"{ ""$type"": ""Elrenex.Core.Component.Movement, Elrenex.Core"", ""id"": ""m-e1"",
                ""isOn"": true, ""movementType"": 0, ""path"": [ { ""x"": 0, ""y"": 0, ""z"": 5 }, { ""x"": 0, ""y"": 0, ""z"": 10 } ],
                ""smoothPath"": 10, ""speed"": 2, ""timeWait"": 0.5,
                ""inboundMessageHandler"": { ""records"": [] }, ""outboundMessageHandler"": { ""records"": [] } }")).ToArray();
            return mover;
        }
    }
}
