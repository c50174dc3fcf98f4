using System.Collections.Generic;
using System.Linq;
using RENLELOR.Features.MainMenu;
using RENLELOR.Features.MainMenu.Panels;
using TORREBEX.UI.Features.MainMenu.Datas;
using TORREBEX.UI.Management;
using EnhancedUI.EnhancedScroller;
using UnityEngine.UI;
using Xunit;

namespace Elrenex.Tests.U
{
    [Collection("U")]
    public sealed class WorldTests
    {
        // J47: the world panel loads its five categories through the world panel data controller; a category's "show all"
        // lists it page by page, each row of six a row of worlds; a world's detail shows its upload date.
        [Fact]
        public void J47_WorldPanelLoadsItsCategories() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            ui.SignIn("ann@mail.test", "Ann");
            var center = ui.ShowCenterWindow();
            var panel = ui.Await(UiFixture.Shown<PanelManager>().Show<WorldPanel>(center.transform));
            var worlds = panel.GetComponentInChildren<WorldPanelController>();

            List<WorldCategoryGridData> Categories() => UiFixture.Field<List<WorldCategoryGridData>>(worlds, "_worldCategoriesData");
            ui.Until(() => Categories().Count == 5 && Categories().Any(c => c.worlds.Any(w => w.WorldId == "w-venue")), 10, "categories");
            Assert.Equal(new[] { "Top trending", "Popular Worlds", "Favorite Worlds", "Recommended For You", "Recently Join Worlds" },
                Categories().Select(c => c.categoryName));

            // "Show all" on a category's row lists its first page of 20; scrolling to the end pages on to the rest.
            lock (ui.Backend.Store.Lock)
                for (int i = 0; i < 24; i++)
                    ui.Backend.Store.Worlds.Add(System.Text.Json.Nodes.JsonNode.Parse("{\"world_id\":\"w-" + i + "\",\"owner_id\":\"creator\",\"template_key\":\"venue-pack\",\"template_version\":\"3\",\"status\":\"active\",\"publish_status\":\"published\",\"metadata\":{\"name\":\"World " + i + "\"}}").AsObject());
            var rows = UiFixture.Field<EnhancedScroller>(worlds, "_scrollerCategories");
            ui.Until(() => rows.GetCellViewAtDataIndex(1) is WorldCategoriesCellView, 10, "category rows");
            UiFixture.Field<Button>(rows.GetCellViewAtDataIndex(1), "_btnShowAll").onClick.Invoke();
            List<WorldGridData> All() => UiFixture.Field<List<WorldGridData>>(worlds, "_worldCategoryListData");
            ui.Until(() => All().Count == 20, 10, "first page");
            var list = UiFixture.Field<EnhancedScroller>(worlds, "_scrollerCategoryList");
            list.NormalizedScrollPosition = 1f;
            ui.Until(() => All().Count >= 25, 10, "next page");
            ui.Frames(10);
            Assert.Equal(25, All().Select(w => w.WorldId).Distinct().Count());
            Assert.Equal(25, All().Count);
            Assert.All(Enumerable.Range(0, 5), row => Assert.IsType<WorldCategoryListCellView>(list.GetCellViewAtDataIndex(row)));

            // A world's detail shows when it was uploaded: the backend keeps the time it stored the world.
            WorldGridData Recommended() => Categories().Single(c => c.categoryName == "Recommended For You").worlds.FirstOrDefault(w => w.WorldId == "w-venue");
            ui.Until(() => Recommended() != null, 10, "recommended world");
            var venue = Recommended();
            var detail = ui.Await(UiFixture.Shown<WindowManager>().Show<WorldDetailWindow>()).GetComponent<WorldDetailController>();
            detail.SetData(venue);
            var model = UiFixture.Field<WorldDetailViewModel>(detail, "_worldDetailViewModel");
            Assert.Equal(System.DateTime.Now.ToString("MMM dd, yyyy", new System.Globalization.CultureInfo("en-US")), model.UploadDate);
        });

        // J47: a world chosen in the Top trending row comes from the interaction service with no update date; its
        // detail shows "Not specified" for the upload date, then the world's fetched copy with its date.
        [Fact]
        public void J47_TrendingWorldWithoutADateShowsItsDetail() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            ui.SignIn("ann@mail.test", "Ann");
            ui.Await(UiFixture.Shown<ScreenManager>().Show<MainMenuScreen>());
            ui.Until(() => UiFixture.Shown<WorldPanel>() != null, 10, "world panel");
            var rows = UiFixture.Field<EnhancedScroller>(UiFixture.Shown<WorldPanelController>(), "_scrollerCategories");
            WorldItemViewModel Trending() => (rows.GetCellViewAtDataIndex(0) as WorldCategoriesCellView)?.rowCellViews[0].WorldItemViewModel;
            ui.Until(() => Trending()?.WorldData?.WorldId == "w-venue", 10, "trending row");

            Trending().OnSelected();
            WorldDetailViewModel Detail() => UiFixture.Shown<WorldDetailController>() is { } d ? UiFixture.Field<WorldDetailViewModel>(d, "_worldDetailViewModel") : null;
            ui.Until(() => Detail()?.UploadDate == "Not specified", 10, "detail without a date");
            ui.Until(() => Detail().UploadDate == System.DateTime.Now.ToString("MMM dd, yyyy", new System.Globalization.CultureInfo("en-US")), 10, "fetched date");
        });
    }
}
