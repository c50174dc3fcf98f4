/*
 * Covers three server-side behaviours. A MessageEventHandler maps inbound messages to trigger
 * names from its records. A DJGroupsManager switches the lights of a named group only, with no
 * runner involved. A full room built from a layout with one screen makes its stream component
 * start a video stream. In that last test the room's StreamsManager is polled until
 * MediaResourcesManager lists the stream, any Unity error or exception logged during the wait
 * fails the test, and the stream must be parented under the streams manager and named after the
 * room id.
 */
using Elrenex.Features.Client.DJ;
using Elrenex.Features.Server.Sync;
using Elrenex.Features.Server.Sync.ChildComponent;
using Elrenex.Features.Server.Sync.ChildComponent.Event;
using Elrenex.Core.Fusion.Sync.Data;
using Elrenex.Shared.Datas;
using Elrenex.Shared.Media;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.V
{
    /// <summary>J85 object events, J87 DJ controls and J89 media managers (from the host's server scene), through the sync and media classes.</summary>
    public class ServerSyncTests
    {
        [Fact]
        public void J85_inbound_message_records_map_a_message_to_its_handler_and_unknown_ones_to_nothing()
        {
            EngineLoop.Reset();
            var handler = new GameObject("Component").AddComponent<MessageEventHandler>();
            // One inbound record maps both "open" and "unlock" to OnTriggerStart; the outbound
            // records are empty.
            handler.SetData(JObject.Parse(@"{
                ""inboundMessageHandler"": { ""records"": [ { ""messages"": [ ""open"", ""unlock"" ], ""handler"": ""OnTriggerStart"" } ] },
                ""outboundMessageHandler"": { ""records"": [] } }"));

            // The trailing space in "unlock " still maps, so the lookup is not an exact string
            // match.
            Assert.Equal("OnTriggerStart", handler.GetTriggerActionByMsgCommand("unlock "));
            // A trigger name comes back unchanged even though no record lists it.
            Assert.Equal("OnTriggerStop", handler.GetTriggerActionByMsgCommand("OnTriggerStop"));
            // An unmatched message yields an empty string, not null.
            Assert.Equal(string.Empty, handler.GetTriggerActionByMsgCommand("close"));
        }

        [Fact]
        public void J87_a_DJ_light_group_command_switches_the_lights_of_that_group_only()
        {
            EngineLoop.Reset();
            // A plain controller with no runner, so the group switch is tested without networking.
            var room = new GameObject("Room").AddComponent<ParentSyncObjectController>();
            var lightObject = new GameObject("Light");
            lightObject.transform.SetParent(room.transform);
            lightObject.AddComponent<LightComponentController>();
            var light = lightObject.AddComponent<LightComponentNetworkSync>();
            var djGroups = new GameObject("DJ").AddComponent<DJGroupsManager>();
            // Registers the room, and with it the child light, under group type "Light" and id
            // "stage".
            djGroups.AddGroup("Light", "stage", room);

            djGroups.OnReceivedMessage(new GroupCommand { groupType = "Light", groupId = "stage", groupStatus = true });
            Assert.True(light.IsOn);

            // A command for a different group id with status false leaves the stage light on.
            djGroups.OnReceivedMessage(new GroupCommand { groupType = "Light", groupId = "other", groupStatus = false });
            Assert.True(light.IsOn);
        }

        [Fact]
        public Task J89_a_layout_stream_object_starts_its_video_stream_and_the_rooms_live_stream_registers() => RoomBuildTests.Room(new RoomLayoutData
        {
            Environments = new List<EnvironmentData>(),
            Entities = new List<EntityData> { Screen() }
        }, runner =>
        {
            var errors = new List<string>();
            // Collects only Error and Exception log entries, each with its stack trace; the
            // finally block removes the handler.
            Application.LogCallback log = (condition, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(condition + "\n" + stack); };
            Application.logMessageReceived += log;
            try
            {
                // The screen's model loads, its stream component starts the video "v1" streaming to the room; the
                // room's streams manager then lists the room's live streams and spawns and registers the new one.
                var media = Object.FindAnyObjectByType<MediaResourcesManager>();
                var streams = Object.FindAnyObjectByType<StreamsManager>();
                // Up to 300 rounds of a tick plus a 10 ms sleep. On i = 0, 20, 40 and so on the
                // stream list is refreshed, at most 15 refreshes in all.
                for (var i = 0; i < 300 && media.GetStreamResources().Count == 0; i++)
                {
                    if (i % 20 == 0) streams.UpdateListStream();
                    EngineLoop.Tick(); Thread.Sleep(10);
                }
                var stream = Assert.Single(media.GetStreamResources());
                // The registered stream must be a child of the streams manager's transform.
                Assert.Same(streams.transform, stream.transform.parent);
                // The video's stream goes by the room's id, the name the component starts it with.
                Assert.Equal(Object.FindAnyObjectByType<RoomSettingsController>().RoomSettings.RoomID.ToString(), stream.StreamData.streamName.ToString());
                Assert.True(errors.Count == 0, string.Join("\n---\n", errors));
            }
            finally { Application.logMessageReceived -= log; }
        }, "Screen");

        /// <summary>A screen whose stream object shows the video "v1", on.</summary>
        static EntityData Screen()
        {
            // The third argument "Screen" matches the "Screen" passed to Room.
            var screen = RoomBuildTests.Entity("e1", "Screen", "Screen");
            // Appends a stream object component that is on and whose source is the video "v1"; its
            // handler records are empty.
            screen.Components = screen.Components.Append(JObject.Parse(@"{ ""$type"": ""Elrenex.Core.Component.StreamObject, Elrenex.Core"", ""id"": ""s-e1"",
                ""isOn"": true, ""sourceType"": ""video"", ""sourceId"": ""v1"",
                ""inboundMessageHandler"": { ""records"": [] }, ""outboundMessageHandler"": { ""records"": [] } }")).ToArray();
            return screen;
        }
    }
}
