using Elrenex.Features.Client.DJ;
using Elrenex.Features.Server.Sync;
using Elrenex.Features.Server.Sync.ChildComponent;
using Elrenex.Features.Server.Sync.ChildComponent.Event;
using Elrenex.Shared.Media;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.V
{
    /// <summary>J85 object events, J87 DJ controls and J89 media managers, through the sync and media classes.</summary>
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
        public void J89_media_manager_finds_registered_cameras_by_id_until_removed()
        {
            EngineLoop.Reset();
            var media = new GameObject("Media").AddComponent<MediaResourcesManager>();
            var camera = new GameObject("Camera").AddComponent<CameraComponentNetworkSync>();

            media.AddCamera("cam-1", camera);

            Assert.True(media.GetCameraById("cam-1", out var found));
            Assert.Same(camera, found);
            Assert.False(media.GetCameraById("cam-2", out _));
            media.RemoveCamera("cam-1");
            Assert.False(media.GetCameraById("cam-1", out _));
        }
    }
}
