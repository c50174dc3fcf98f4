using Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.NewPlayerController.Runtime.Scripts.PlayerController.Input;
using Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.NewPlayerController.Runtime.Scripts.PlayerController.Movement;
using Elrenex.Core.Settings;
using Elrenex.Host;
using Elrenex.Shared.DataStorage;
using Elrenex.Shared.Network.Player;
using Elrenex.Shared.WebSocket;
using ReadyPlayerMe.XR;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Elrenex.Tests.C
{
    public sealed class LocalPlayerTests
    {
        // J71: on desktop, W walks the local player forward at the walk speed with its body following, F toggles
        // flying, and a crouch toggle while flying is refused.
        [Fact]
        public void DesktopInputMovesAndSwitchesTheLocalPlayer()
        {
            PlayerPlatformDetector.ForcedPlatform = PlayerPlatformDetector.Platform.Desktop;
            var keyboard = Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
            var hardware = new GameObject("hardware").AddComponent<HardwareComponentReferences>();

            var services = new GameObject("services");
            services.SetActive(false);
            var settings = services.AddComponent<GlobalSettingsManager>();
            var store = services.AddComponent<ClientDataStorage>();
            SceneBuilder.Set(store, "_webSocketManager", services.AddComponent<WebSocketManager>());
            SceneBuilder.Set(store, "_globalSettingsManager", settings);

            var body = new GameObject("visual");
            body.SetActive(false);
            var visual = body.AddComponent<VisualPlayer>();
            SceneBuilder.Set(visual, "vrik", body.AddComponent<VRIK>());
            SceneBuilder.Set(visual, "_animator", body.AddComponent<Animator>());
            SceneBuilder.Set(visual, "heightCalibrator", body.AddComponent<HeightCalibrator>());
            SceneBuilder.Set(visual, "loadAvatarEffect", new GameObject("effect").AddComponent<ParticleSystem>());
            SceneBuilder.Set(visual, "visualGameObjects", new GameObject[0]);
            SceneBuilder.Set(visual, "_clientDataStorage", store);
            SceneBuilder.Set(visual, "_globalSettingsManager", settings);

            var root = new GameObject("local player");
            root.SetActive(false);
            var capsule = root.AddComponent<CharacterController>();
            var input = root.AddComponent<DesktopLocomotionInput>();
            var movement = root.AddComponent<LocalPlayerMovement>();
            SceneBuilder.Set(movement, "characterRigidbody", capsule);
            SceneBuilder.Set(movement, "visual", visual);
            var player = root.AddComponent<LocalPlayerController>();
            SceneBuilder.Set(player, "characterRigidbody", capsule);
            SceneBuilder.Set(player, "visual", visual);
            SceneBuilder.Set(player, "desktopInputModule", input);
            SceneBuilder.Set(player, "movementModule", movement);
            SceneBuilder.Set(player, "_globalSettingsManager", settings);
            try
            {
                services.SetActive(true);
                body.SetActive(true);
                root.SetActive(true);
                EngineLoop.Tick(0.02f);
                var start = root.transform.position;

                keyboard[Key.W].SetPressed(true);
                for (var i = 0; i < 10; i++) EngineLoop.Tick(0.02f);
                keyboard[Key.W].SetPressed(false);
                Assert.InRange(root.transform.position.z - start.z, 0.9f, 1.1f);
                Assert.Equal(root.transform.position.z, body.transform.position.z, 3);
                Assert.False(player.IsFlying);

                keyboard[Key.F].SetPressed(true);
                EngineLoop.Tick(0.02f);
                keyboard[Key.F].SetPressed(false);
                Assert.True(player.IsFlying);

                keyboard[Key.C].SetPressed(true);
                EngineLoop.Tick(0.02f);
                keyboard[Key.C].SetPressed(false);
                Assert.False(player.IsCrouching);
            }
            finally
            {
                PlayerPlatformDetector.ForcedPlatform = null;
                Keyboard.current = new Keyboard();
                foreach (var go in new[] { root, body, services, hardware.gameObject })
                    Object.DestroyImmediate(go);
            }
        }
    }
}
