/*
 * Drives the main menu search: world queries on the search result panel, and a user search from
 * the bottom window's suggestion list through to the social panel's profile. Panel state is read
 * from private fields by name with UiFixture.Field. Each step waits with ui.Until for the
 * asynchronous results.
 */
using System.Collections.Generic;
using RENLELOR.Features.MainMenu;
using RENLELOR.Features.MainMenu.Profiles;
using RENLELOR.Features.MainMenu.Socials;
using TMPro;
using TORREBEX.UI.Features.MainMenu;
using TORREBEX.UI.Features.MainMenu.Datas;
using TORREBEX.UI.Management;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Elrenex.Tests.U
{
    [Collection("U")]
    public sealed class SearchTests
    {
        // J49: a world search lists the worlds whose name matches, with no "no data" panel; a search that matches
        // nothing shows the "no data" panel.
        [Fact]
        public void J49_WorldSearchListsMatchesOrShowsNoData() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            var center = ui.ShowCenterWindow();
            var panel = ui.Await(UiFixture.Shown<PanelManager>().Show<SearchResultPanel>(center.transform));
            ui.Frames(2);
            var search = panel.GetComponent<SearchResultPanelController>();
            var noData = UiFixture.Field<GameObject>(search, "panelNoDataLoaded");

            // "Neon" matches the fixture's world w-venue, which comes first in the results.
            search.SetSearchQuery("Neon", SearchType.World);
            ui.Until(() => UiFixture.Field<List<WorldGridData>>(search, "_worldCategoryListData").Count > 0, 10, "world results");
            Assert.Equal("w-venue", UiFixture.Field<List<WorldGridData>>(search, "_worldCategoryListData")[0].WorldId);
            Assert.False(noData.activeSelf);

            // The second query replaces the first results: the list empties and the "no data"
            // panel turns on.
            search.SetSearchQuery("Nothing like it", SearchType.World);
            ui.Until(() => noData.activeSelf, 10, "no-data panel");
            Assert.Empty(UiFixture.Field<List<WorldGridData>>(search, "_worldCategoryListData"));
        });

        // J49 and J50: a signed-up user found by a user search is listed; choosing their row opens the social panel on
        // their profile.
        [Fact]
        public void J49_UserFoundBySearchOpensTheirProfile() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            ui.SignIn("ann@mail.test", "Ann");
            // Only bob's id is kept, to compare with the profile opened at the end.
            var (bob, _) = ui.OtherUser("bob@mail.test", "Bobby");
            var menu = ui.Await(UiFixture.Shown<ScreenManager>().Show<MainMenuScreen>());
            ui.Until(() => UiFixture.Shown<WorldPanel>() != null, 10, "world panel");
            var bottom = menu.GetBottomWindow();
            // Typing "Bobby" into the bottom window's search field feeds the user suggestion,
            // whose button opens the search results for users.
            UiFixture.Field<TMP_InputField>(bottom, "_inputFieldSearch").text = "Bobby";
            var suggestions = UiFixture.Field<GameObject>(bottom, "_panelSuggestion");
            ui.Frames(1); // the suggestion buttons listen from the panel's Start, a frame after it shows
            UiFixture.Field<Button>(suggestions.GetComponent<SearchCategoryPanel>(), "suggestUserItem").onClick.Invoke();
            ui.Until(() => UiFixture.Shown<SearchResultPanelController>() != null, 10, "search results");
            var users = UiFixture.Shown<SearchResultPanelController>()._scrollerUserList;
            // Row reads the first row of the first cell. It returns null while that cell is not
            // built yet or is of another type, so ui.Until can keep polling it.
            FriendItemViewModel Row() => (users.GetCellViewAtDataIndex(0) as FriendSearchCellView)?.RowCellViews[0].FriendItemViewModel;
            ui.Until(() => Row()?.Name == "Bobby", 10, "user row");

            // Selecting the row opens the social panel, whose profile header shows bob's id once
            // loaded.
            Row().OnSelected();
            ui.Until(() => UiFixture.Shown<SocialPanel>() != null, 10, "social panel");
            var profile = UiFixture.Shown<SocialPanel>().ProfilePanelController;
            ui.Until(() => UiFixture.Field<ProfileHeaderCellView>(profile, "_profileHeaderCellView")?.ProfileHeaderViewModel.ProfileID == bob, 10, "bob's profile");
        });
    }
}
