/*
 * Exercises the notification "time ago" formatter and the snooze controls of the settings'
 * notification section. The formatter test feeds TimeFormatter times offset from now. The snooze
 * test opens the settings panel in the center window and reads the section's private fields by
 * name through UiFixture.Field. It then flips the section's toggles and dropdown and reads the
 * result back from GlobalSettingsManager's notification settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Elrenex._App.Features.CLIENT;
using Elrenex._App.Features.CLIENT.RENLELOR.MainMenu.Scripts.Sheets;
using Elrenex.Core.Settings;
using Elrenex.Tests.U;
using RENLELOR.Features.MainMenu.Notifications;
using RENLELOR.Features.MainMenu.Settings;
using TORREBEX.UI.Management;
using UnityEngine.UI;
using Xunit;

namespace Elrenex.Tests.M
{
    /// <summary>
    /// Test classes in the same xunit collection "U" run one at a time, so they can share the
    /// fixture's UI state.
    /// </summary>
    [Collection("U")]
    public sealed class UiHelperTests
    {
        // J105: the "time ago" text of notifications, from unix seconds and from a date string.
        [Fact]
        public void TimeSinceTextNamesTheLargestWholeUnit()
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            Assert.Equal("just now", TimeFormatter.FormatTimeSince(now));
            // 90 minutes is 1.5 hours, and only the largest whole unit is named, so it reads "1h".
            // Likewise 15 days is 15 / 7 = 2 whole weeks, "2w", and 400 days is one whole year,
            // "1y".
            Assert.Equal("1h", TimeFormatter.FormatTimeSince(now - 90 * 60));
            Assert.Equal("2w", TimeFormatter.FormatTimeSince(now - 15 * 86400));
            var longAgo = DateTime.UtcNow.AddDays(-400).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            Assert.Equal("1y", TimeFormatter.FormatTimeSince(longAgo));
            Assert.Equal("Unknown time", TimeFormatter.FormatTimeSince("not a date"));
        }

        // J105: in the settings' notification section, turning the all-notifications snooze toggle off and picking
        // "2 minutes" mutes notifications until two minutes from now; a category's snooze toggle mutes that category.
        [Fact]
        public void SnoozeToggleMutesNotificationsForTheChosenTime() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            var center = ui.ShowCenterWindow();
            var panel = ui.Await(UiFixture.Shown<PanelManager>().Show<SettingPanel>(center.transform)).GetComponent<SettingPanelController>();
            var sections = UiFixture.Field<List<SettingSection>>(panel, "_sectionPrefabs");
            var menus = UiFixture.Field<List<SectionMenu>>(panel, "_sectionMenus");
            var index = sections.FindIndex(s => s is SettingNotificationSection);
            // Menu 0 is turned off before the notification section's menu is turned on. The two
            // frames that follow let the section show before its fields are read.
            menus[0].Toggle.isOn = false;
            menus[index].Toggle.isOn = true;
            ui.Frames(2);
            var section = sections[index];
            var settings = UiFixture.Shown<GlobalSettingsManager>().GetNotificationSettings();

            var all = UiFixture.Field<TimerToggleListItem>(section, "timerToggleAllNotifications").TimerToggleManager;
            UiFixture.Field<Toggle>(all, "toggle").isOn = false;
            UiFixture.Field<TMPro.TMP_Dropdown>(all, "dropdown").value = 7;
            // The settings change as soon as the toggle and dropdown values are set, with no frame
            // in between.
            Assert.False(settings.DisplayNotifications);
            Assert.Equal(7, settings.DisplayNotificationCountDown);
            // The end time is stored as a string of UTC ticks. It was set a moment ago, so it lies
            // just under two minutes ahead.
            var until = new DateTime(long.Parse(settings.AllNotificationEndTime), DateTimeKind.Utc);
            Assert.InRange(until, DateTime.UtcNow.AddMinutes(1.9), DateTime.UtcNow.AddMinutes(2));
            ui.Frames(2);
            // Less than two full minutes remain, so the countdown shows the whole minute "1m".
            Assert.Equal("1m", UiFixture.Field<TMPro.TextMeshProUGUI>(all, "countdownText").text);

            var world = UiFixture.Field<List<TimerToggleListItem>>(section, "timerToggleManagers").Single(t => t.Type == NotificationMenuItem.NotificationType.WORLD);
            UiFixture.Field<Toggle>(world.TimerToggleManager, "toggle").isOn = false;
            Assert.False(settings.WorldNotificationEnable);
            Assert.True(settings.AvatarNotificationEnable);
        });
    }
}
