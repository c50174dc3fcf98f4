using System.Collections.Generic;
using RENLELOR.Features.MainMenu;
using RENLELOR.Features.Screens;
using TORREBEX.UI;
using TORREBEX.UI.Components;
using TORREBEX.UI.Features.MainMenu;
using TORREBEX.UI.Features.MainMenu.Datas;
using TORREBEX.UI.Management;
using UnityEngine;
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
            var alert = ui.Await(UiFixture.Shown<ScreenManager>().Show<AlertDialogScreen>());
            var center = ui.Await(UiFixture.Shown<WindowManager>().Show<CenterWindow>(false, new WindowConfig(), alert));
            var panel = ui.Await(UiFixture.Shown<PanelManager>().Show<SearchResultPanel>(center.transform));
            ui.Frames(2);
            var search = panel.GetComponent<SearchResultPanelController>();
            var noData = UiFixture.Field<GameObject>(search, "panelNoDataLoaded");

            search.SetSearchQuery("Neon", SearchType.World);
            ui.Until(() => UiFixture.Field<List<WorldGridData>>(search, "_worldCategoryListData").Count > 0, 10, "world results");
            Assert.Equal("w-venue", UiFixture.Field<List<WorldGridData>>(search, "_worldCategoryListData")[0].WorldId);
            Assert.False(noData.activeSelf);

            search.SetSearchQuery("Nothing like it", SearchType.World);
            ui.Until(() => noData.activeSelf, 10, "no-data panel");
            Assert.Empty(UiFixture.Field<List<WorldGridData>>(search, "_worldCategoryListData"));
        });
    }
}
