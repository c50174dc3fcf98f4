using System.Collections.Generic;
using System.Linq;
using RENLELOR.Features.MainMenu;
using RENLELOR.Features.MainMenu.Settings;
using TMPro;
using TORREBEX.UI.Management;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static RENLELOR.Features.MainMenu.MainMenuScreen;

namespace Elrenex.Tests.U
{
    [Collection("U")]
    public sealed class MainMenuTests
    {
        // J45: the menu opens its three windows on the World tab with the unread badge; a left tab shows its panel in
        // the centre window, a bottom tab clears the left tabs and shows its own panel; the search field suggests and opens results there; each shown panel replaces the one before.
        [Fact]
        public void J45_MenuTabsShowTheirPanelsAndTheBadgeCountsUnread() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            var me = ui.SignIn("ann@mail.test", "Ann");
            var (_, bobToken) = ui.OtherUser("bob@mail.test", "Bob");
            ui.Post("/profile-api/friends/invite", bobToken, "{\"friendId\":\"" + me + "\"}");

            var menu = ui.Await(UiFixture.Shown<ScreenManager>().Show<MainMenuScreen>());
            ui.Until(() => UiFixture.Shown<WorldPanel>() != null, 10, "world panel");
            var bottom = menu.GetBottomWindow();
            var count = UiFixture.Field<TextMeshProUGUI>(bottom, "_notificationCountText");
            ui.Until(() => count.text == "1" && count.transform.parent.gameObject.activeSelf, 10, "unread badge");

            ui.Frames(20); // tab switches closer than 0.3 s apart are refused
            var leftTabs = UiFixture.Field<List<Toggle>>(menu.LeftWindow, "_normalToggles");
            leftTabs[0].isOn = true;
            ui.Until(() => UiFixture.Shown<HomePanel>() != null, 10, "home panel");
            Assert.Equal(MainMenuGlobalTab.Home, menu.CurrentGlobalTab);
            Assert.Same(menu.GetCentreWindow().transform, UiFixture.Shown<HomePanel>().transform.parent);
            Assert.Null(UiFixture.Shown<WorldPanel>());

            ui.Frames(20);
            UiFixture.Field<Toggle>(bottom, "_toggleNotification").isOn = true;
            ui.Until(() => UiFixture.Shown<NotificationPanel>() != null, 10, "notification panel");
            Assert.Equal(MainMenuGlobalTab.Notification, menu.CurrentGlobalTab);
            Assert.DoesNotContain(leftTabs, t => t.isOn);
            Assert.Null(UiFixture.Shown<HomePanel>());

            // Typing in the search field shows the suggestions; a chosen suggestion opens the result panel.
            var search = UiFixture.Field<TMP_InputField>(bottom, "_inputFieldSearch");
            search.text = "Neon";
            var suggestions = UiFixture.Field<GameObject>(bottom, "_panelSuggestion");
            Assert.True(suggestions.activeSelf);
            ui.Frames(1); // the suggestion buttons listen from the panel's Start, a frame after it shows
            UiFixture.Field<Button>(suggestions.GetComponent<TORREBEX.UI.Features.MainMenu.SearchCategoryPanel>(), "suggestWorldItem").onClick.Invoke();
            ui.Until(() => UiFixture.Shown<TORREBEX.UI.Features.MainMenu.SearchResultPanel>()?.transform.parent == menu.GetCentreWindow().transform, 10, "search results");
            Assert.Null(UiFixture.Shown<NotificationPanel>());
        });
    }
}
