using System.Linq;
using Elrenex.Features.Client.JoyStick;
using Elrenex.Host;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.C
{
    public sealed class RadialMenuTests
    {
        private static UIJoystickData Page(JoystickMenuType type, params (int id, string key)[] buttons) => new UIJoystickData
        {
            joystickMenuType = type,
            numberButton = buttons.Length,
            buttonInforDatas = buttons.Select(b => new ButtonInforData { buttonId = b.id, key = b.key, name = b.key }).ToList()
        };

        private static string[] Keys(UltimateRadialMenu menu) => menu.UltimateRadialButtonList.Select(b => b.buttonInfo.key).ToArray();

        private static void Click(UltimateRadialMenu menu, string key) =>
            menu.UltimateRadialButtonList.First(b => b.buttonInfo.key == key).OnInteract();

        // J69: the radial menu opens on its home page from the config, a home button switches to its page (whose
        // first tool, the camera, is disabled), the page's back button returns home, and disabling the menu hands
        // back the page it was on.
        [Fact]
        public void RadialMenuPagesFollowTheirButtons()
        {
            var config = ScriptableObject.CreateInstance<UIJoystickConfig>();
            config.uiJoystickDatas.Add(Page(JoystickMenuType.HOME, (1, "emojis"), (2, "tools"), (3, "options"), (4, "expressions")));
            config.uiJoystickDatas.Add(Page(JoystickMenuType.TOOLS, (1, "camera"), (2, "back"), (3, "search")));
            var prefab = new GameObject("radial prefab");
            prefab.AddComponent<UltimateRadialMenu>();
            var go = new GameObject("radial menu");
            go.SetActive(false);
            var controller = go.AddComponent<UIRadialMenuController>();
            SceneBuilder.Set(controller, "_uiJoystickConfig", config);
            SceneBuilder.Set(controller, "_joystickPrefabs", prefab);
            var closed = 0;
            var reported = JoystickMenuType.None;
            try
            {
                go.SetActive(true);
                controller.Setup(JoystickMenuType.HOME, page => reported = page, () => closed++, null);
                var menu = go.GetComponentInChildren<UltimateRadialMenu>();
                Assert.True(menu.IsEnabled);
                Assert.Equal(new[] { "emojis", "tools", "options", "expressions" }, Keys(menu));

                Click(menu, "tools");
                Assert.Equal(new[] { "camera", "back", "search" }, Keys(menu));
                Click(menu, "back");
                Assert.Equal(new[] { "emojis", "tools", "options", "expressions" }, Keys(menu));

                Click(menu, "tools");
                Click(menu, "camera");
                Assert.Equal(0, closed);
                go.SetActive(false);
                Assert.Equal(JoystickMenuType.TOOLS, reported);
            }
            finally
            {
                Object.DestroyImmediate(go);
                Object.DestroyImmediate(prefab);
            }
        }
    }
}
