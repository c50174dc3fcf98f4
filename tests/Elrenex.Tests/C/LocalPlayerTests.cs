using Elrenex.Tests.U;
using UnityEngine.InputSystem;
using Xunit;

namespace Elrenex.Tests.C
{
    [Collection("U")]
    public sealed class LocalPlayerTests
    {
        // J71: in a joined world on desktop, W walks the scene's local player forward with its visual following, F
        // toggles flying, and a crouch toggle while flying is refused.
        [Fact]
        public void DesktopInputMovesAndSwitchesTheLocalPlayer() => InGameFixture.Play(ui =>
        {
            var keyboard = Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
            var player = UiFixture.Shown<LocalPlayerController>();
            var visual = UiFixture.Shown<VisualPlayer>();
            Assert.Same(player, HardwareComponentReferences.Instance.LocalPlayerController);
            ui.Frames(2);
            var start = player.transform.position;

            keyboard[Key.W].SetPressed(true);
            ui.Frames(12);
            keyboard[Key.W].SetPressed(false);
            Assert.InRange(player.transform.position.z - start.z, 0.5f, 1.5f);
            Assert.Equal(player.transform.position.z, visual.transform.position.z, 3);
            Assert.False(player.IsFlying);

            keyboard[Key.F].SetPressed(true);
            ui.Frames(1);
            keyboard[Key.F].SetPressed(false);
            Assert.True(player.IsFlying);

            keyboard[Key.C].SetPressed(true);
            ui.Frames(1);
            keyboard[Key.C].SetPressed(false);
            Assert.False(player.IsCrouching);
            Keyboard.current = new Keyboard();
        });
    }
}
