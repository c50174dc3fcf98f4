/*
 * Checks the settings panel's logout confirmation and its section menus. ShowSettings opens the
 * panel in the center window, waiting two frames before and after so its sections exist. The tests
 * then drive buttons and toggles read by field name.
 */
using System.Collections.Generic;
using RENLELOR.Features.MainMenu.Settings;
using TORREBEX.UI.Management;
using RENLELOR.Features.MainMenu;
using RENLELOR.Features.Popups;
using UnityEngine.UI;
using Xunit;

namespace Elrenex.Tests.U
{
    [Collection("U")]
    public sealed class SettingsTests
    {
        static SettingPanel ShowSettings(UiFixture ui, out CenterWindow center)
        {
            ui.Frames(2);
            center = ui.ShowCenterWindow();
            var panel = ui.Await(UiFixture.Shown<PanelManager>().Show<SettingPanel>(center.transform));
            ui.Frames(2);
            return panel;
        }

        // J53: logout asks to confirm; cancel keeps the session, confirm logs out (auto-login is turned off).
        [Fact]
        public void J53_LogoutAsksThenLogsOut() => UiFixture.Play(ui =>
        {
            var panel = ShowSettings(ui, out _);
            // Auto-login is switched on first, since confirming logout turns it off. Its status is
            // the test's sign of a completed logout.
            Elrenex.Shared.Utils.Constant.SetIsAutoLogin(true);
            var logout = UiFixture.Field<Button>(panel.GetComponent<SettingPanelController>(), "_btnLogout");

            logout.onClick.Invoke();
            ui.Until(() => UiFixture.Shown<ConfirmPopup>() != null, 10, "confirm popup");
            UiFixture.Field<Button>(UiFixture.Shown<ConfirmPopup>(), "_btnCancel").onClick.Invoke();
            // Thirty frames give a logout started by cancel time to show before auto-login is
            // checked to still be on.
            ui.Frames(30);
            Assert.True(Elrenex.Shared.Utils.Constant.GetAutoLoginStatus());

            logout.onClick.Invoke();
            ui.Until(() => UiFixture.Shown<ConfirmPopup>() != null, 10, "confirm popup");
            UiFixture.Field<Button>(UiFixture.Shown<ConfirmPopup>(), "_btnConfirm").onClick.Invoke();
            ui.Until(() => !Elrenex.Shared.Utils.Constant.GetAutoLoginStatus(), 10, "logged out");
        });

        // J53: the settings panel opens on its first section; turning another section's menu on shows that section
        // and hides the one before.
        [Fact]
        public void J53_SectionMenuSwitchesTheShownSection() => UiFixture.Play(ui =>
        {
            var panel = ShowSettings(ui, out _);

            var controller = panel.GetComponent<SettingPanelController>();
            var menus = UiFixture.Field<List<SectionMenu>>(controller, "_sectionMenus");
            var sections = UiFixture.Field<List<SettingSection>>(controller, "_sectionPrefabs");
            Assert.True(sections[0].gameObject.activeSelf);
            Assert.False(sections[1].gameObject.activeSelf);

            // The old menu is turned off first, then the new one on. The shown section changes
            // within the same calls, with no frame in between.
            menus[0].Toggle.isOn = false;
            menus[1].Toggle.isOn = true;
            Assert.True(sections[1].gameObject.activeSelf);
            Assert.False(sections[0].gameObject.activeSelf);
        });
    }
}
