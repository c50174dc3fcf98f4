using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elrenex._App.Features.CLIENT.SETUP_XR_RIG.Scripts.Devices;
using Elrenex._App.Features.CLIENT.SETUP_XR_RIG.Scripts.HeadSetStatus;
using Elrenex._App.Shared.InteractionSystem;
using Elrenex.Features.Client.Runner;
using Elrenex.Features.Client.SceneTransition;
using Elrenex.Features.Client.XR;
using Elrenex.Features.Client.XR.Input;
using Elrenex.Shared.Network.Player;
using Elrenex.Shared.Network.Player.Input;
using Elrenex.Tests.U;
using Elrenex.Tests.V;
using Fusion;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using XRInput = Elrenex.Features.Client.XR.Input.XRInput;

namespace Elrenex.Tests.C
{
    [Collection("U")]
    public sealed class XrRigTests
    {
        // J73: in a joined world, the rig's pose manager places its hand controllers either side and puts the rig on the
        // player; its mirror viewer shows the mirror 2.3 m ahead of the player, blocking controller input, and takes it
        // away; the camera fader's blink darkens the view (the callback at full dark) and clears it again.
        [Fact]
        public void RigSitsOnThePlayerShowsTheMirrorAndBlinks() => InGameFixture.Play(ui =>
        {
            var pose = UiFixture.Shown<XrPoseDeviceManager>();
            Assert.Equal(new Vector3(-0.48f, 1.3f, 0f), pose.LeftHand.parent.localPosition);
            Assert.Equal(new Vector3(0.48f, 1.3f, 0f), pose.RightHand.parent.localPosition);
            var player = UiFixture.Shown<LocalPlayerController>().transform;
            player.position = new Vector3(3f, 0f, 4f);
            pose.SetXRToPlayer(player);
            Assert.Equal(player.position, pose.transform.position);

            var viewer = pose.GetComponent<PlayerMirrorViewer>();
            var controllerInput = UiFixture.Field<InputActionAsset>(UiFixture.Shown<ClientRunner>(), "_playerVRInputAction");
            viewer.ShowMirror(true);
            var mirror = UiFixture.Field<GameObject>(viewer, "_goMirror");
            Assert.Equal(player.position + player.forward * 2.3f + Vector3.up * 1.3f, mirror.transform.position);
            Assert.False(controllerInput.enabled);
            viewer.ShowMirror(false);
            ui.Frames(1);
            Assert.True(mirror == null && controllerInput.enabled);

            var fader = Camera.main.GetComponent<AdvancedCameraFader>();
            var dark = -1f;
            fader.StartBlink(() => dark = fader.target.material.color.a);
            ui.Until(() => dark >= 0f, 5, "full dark");
            Assert.Equal(1f, dark);
            ui.Until(() => !fader.target.gameObject.activeSelf, 5, "cleared");
            Assert.Equal(0f, fader.target.material.color.a);
        });

        // J107: with no headset, the rig's presence detector reports XR as not available and the headset as not worn; the
        // XR input's head and hands are told apart by their identifiers, each hand carrying its own controller.
        [Fact]
        public void NoHeadsetIsReportedAndTheRigPartsAreIdentified()
        {
            var logs = new List<string>();
            Application.LogCallback log = (condition, _, _) => logs.Add(condition);
            try
            {
                InGameFixture.Play(ui =>
                {
                    ui.Frames(2);
                    Assert.Contains("[OpenXRHeadsetDetector] XR not initialized or not available", logs);
                    Assert.False(UiFixture.Shown<OpenXRHeadsetPresenceDetector>().IsHeadsetWorn);

                    var input = UiFixture.Shown<XRInput>();
                    var parts = input.GetComponentsInChildren<XRObjectIdentifier>().ToDictionary(p => p.Type);
                    Assert.Same(input.LocalHeadTransform, parts[XRObjectIdentifier.ControllerType.Head].transform);
                    Assert.Same(input.LeftController, parts[XRObjectIdentifier.ControllerType.LeftHand].GetComponent<LocalController>());
                    Assert.Same(input.RightController, parts[XRObjectIdentifier.ControllerType.RightHand].GetComponent<LocalController>());
                    Assert.NotSame(input.LeftController, input.RightController);
                }, beforeJoin: _ => Application.logMessageReceived += log);
            }
            finally
            {
                Application.logMessageReceived -= log;
            }
        }

        // J109: on the server, the joined player's visual has a physics hand per side whose hand tool reads its own
        // controller's input: a grab pressed on the left controller closes the empty left hand, while the right stays idle.
        [Fact]
        public async Task EachPhysicsHandReadsItsOwnController()
        {
            using var server = await ServerSession.Start("hands-" + Guid.NewGuid());
            var (client, avatar) = await server.Join();
            var input = new Elrenex.Shared.Network.Player.Input.XRInput { HeadRotation = Quaternion.identity, HeightModel = 1.7f, WidthModel = 0.5f,
                LeftHandIKRotation = Quaternion.identity, RightHandIKRotation = Quaternion.identity };
            input.leftControllerCommand.Actions = InputActionXR.GRAB;
            client.GetComponent<NetworkEvents>().OnInput.AddListener((_, networkInput) => networkInput.Set(input));
            for (var i = 0; i < 5; i++) EngineLoop.Tick(1f / 60);

            var hands = avatar.GetComponent<NetworkPlayerController>().Visual.GetComponentsInChildren<NetworkHandController>()
                .ToDictionary(h => h.ControllerType);
            var left = hands[XRObjectIdentifier.ControllerType.LeftHand].HandTool;
            var right = hands[XRObjectIdentifier.ControllerType.RightHand].HandTool;
            Assert.True(server.Errors.Count == 0, string.Join("\n---\n", server.Errors));
            Assert.True(left.GrabPressedEmptyHand && !left.IsIdle);
            Assert.True(!right.GrabPressedEmptyHand && right.IsIdle);
        }
    }
}
