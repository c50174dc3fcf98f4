using System.Linq;
using Elrenex.Features.Client.Managers;
using Elrenex.Tests.U;
using Xunit;

namespace Elrenex.Tests.C
{
    [Collection("U")]
    public sealed class RadialMenuTests
    {
        private static string[] Keys(UltimateRadialMenu menu) => menu.UltimateRadialButtonList.Select(b => b.buttonInfo.key).ToArray();

        private static void Click(UltimateRadialMenu menu, string key) =>
            menu.UltimateRadialButtonList.First(b => b.buttonInfo.key == key).OnInteract();

        // J69: in a joined world, the shortcuts open the rig's radial menu on its home page from the menu's config, a
        // home button switches to its page, the page's back button returns home, and the menu reopens on the page it
        // was closed on.
        [Fact]
        public void RadialMenuPagesFollowTheirButtons() => InGameFixture.Play(ui =>
        {
            var shortcuts = UiFixture.Shown<InputDevicesButtonManager>();
            shortcuts.EnableJoystickMenuPanel(true);
            var menu = UiFixture.Shown<UltimateRadialMenu>();
            Assert.True(menu.IsEnabled);
            Assert.Equal(new[] { "emojis", "tools", "options", "expressions" }, Keys(menu));

            Click(menu, "tools");
            Assert.Equal(new[] { "camera", "back", "search" }, Keys(menu));
            Click(menu, "back");
            Assert.Equal(new[] { "emojis", "tools", "options", "expressions" }, Keys(menu));

            Click(menu, "options");
            shortcuts.EnableJoystickMenuPanel(false);
            Assert.Null(UiFixture.Shown<UltimateRadialMenu>());
            shortcuts.EnableJoystickMenuPanel(true);
            Assert.Equal("osc", Keys(UiFixture.Shown<UltimateRadialMenu>())[0]);
        });
    }
}
