using System.Collections.Generic;
using System.Linq;
using RENLELOR.Features.MainMenu;
using RENLELOR.Features.MainMenu.Panels;
using TORREBEX.UI.Features.MainMenu.Datas;
using TORREBEX.UI.Management;
using Xunit;

namespace Elrenex.Tests.U
{
    [Collection("U")]
    public sealed class HomeTests
    {
        // J46: the home panel fills its five world categories in their fixed order from the world service and shows them
        // as rows.
        [Fact]
        public void J46_HomePanelFillsFiveWorldCategories() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            var center = ui.ShowCenterWindow();
            var panel = ui.Await(UiFixture.Shown<PanelManager>().Show<HomePanel>(center.transform));
            var home = panel.GetComponentInChildren<HomePanelController>();

            List<WorldCategoryGridData> Categories() => UiFixture.Field<List<WorldCategoryGridData>>(home, "_worldCategoriesData");
            ui.Until(() => Categories().Count == 5, 10, "five categories");
            Assert.Equal(new[] { "Top trending", "Popular Worlds", "Favorite Worlds", "Recommended For You", "Recently Join Worlds" },
                Categories().Select(c => c.categoryName));
            // Without a signed-in user the popular and recommended lists still hold the published world.
            Assert.Contains(Categories()[1].worlds, w => w.WorldId == "w-venue");
            Assert.Contains(Categories()[3].worlds, w => w.WorldId == "w-venue");
            // Each category is a row of its cell view, whose first item cell shows the world.
            var rows = UiFixture.Field<EnhancedUI.EnhancedScroller.EnhancedScroller>(home, "_scrollerCategories");
            ui.Until(() => rows.GetCellViewAtDataIndex(1) is HomeCategoriesCellView, 10, "category rows");
            var popular = (HomeCategoriesCellView)rows.GetCellViewAtDataIndex(1);
            Assert.Equal("Neon Venue", UiFixture.Field<HomeItemViewModel>(popular.rowCellViews[0], "homeItemViewModel").Name);
        });
    }
}
