using Elrenex.Features.Client.DJ;
using Elrenex.Features.Server.Sync;
using Elrenex.Features.Server.Sync.ChildComponent;
using Elrenex.Features.Server.Sync.ChildComponent.Event;
using Elrenex.Core.Fusion.Sync.Data;
using Elrenex.Shared.Datas;
using Elrenex.Shared.Media;
using System.Collections.Generic;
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
            handler.SetData(JObject.Parse(@"{
                ""inboundMessageHandler"": { ""records"": [ { ""messages"": [ ""open"", ""unlock"" ], ""handler"": ""OnTriggerStart"" } ] },
                ""outboundMessageHandler"": { ""records"": [] } }"));

            Assert.Equal("OnTriggerStart", handler.GetTriggerActionByMsgCommand("unlock "));
            Assert.Equal("OnTriggerStop", handler.GetTriggerActionByMsgCommand("OnTriggerStop"));
            Assert.Equal(string.Empty, handler.GetTriggerActionByMsgCommand("close"));
        }

        [Fact]
        public void J87_a_DJ_light_group_command_switches_the_lights_of_that_group_only()
        {
            EngineLoop.Reset();
            var room = new GameObject("Room").AddComponent<ParentSyncObjectController>();
            var lightObject = new GameObject("Light");
            lightObject.transform.SetParent(room.transform);
            lightObject.AddComponent<LightComponentController>();
            var light = lightObject.AddComponent<LightComponentNetworkSync>();
            var djGroups = new GameObject("DJ").AddComponent<DJGroupsManager>();
            djGroups.AddGroup("Light", "stage", room);

            djGroups.OnReceivedMessage(new GroupCommand { groupType = "Light", groupId = "stage", groupStatus = true });
            Assert.True(light.IsOn);

            djGroups.OnReceivedMessage(new GroupCommand { groupType = "Light", groupId = "other", groupStatus = false });
            Assert.True(light.IsOn);
        }

        [Fact]
        public async Task J89_videos_and_streams_added_to_the_scenes_media_managers_are_spawned_under_them_and_registered()
        {
            using var server = await ServerSession.Start("wvenue_1");
            var videos = Object.FindAnyObjectByType<VideosManager>();
            var streams = Object.FindAnyObjectByType<StreamsManager>();
            var media = Object.FindAnyObjectByType<MediaResourcesManager>();

            videos.AddVideoData(new List<Video> { new Video { id = "v1", name = "Intro" } });
            streams.AddStream(new StreamData { streamId = "s1", streamName = "Live" });

            var video = Assert.Single(media.GetVideoResources());
            Assert.Equal("v1", video.VideoData.videoId.ToString());
            Assert.Same(videos.transform, video.transform.parent);
            Assert.True(media.GetStreamById("s1"));
            Assert.Same(streams.transform, Assert.Single(media.GetStreamResources()).transform.parent);

            server.Runner.Despawn(video.Object);
            Assert.Empty(media.GetVideoResources());
            Assert.True(server.Errors.Count == 0, string.Join("\n---\n", server.Errors));
        }
    }
}
