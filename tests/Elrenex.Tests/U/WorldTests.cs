using System.Collections.Generic;
using System.Linq;
using RENLELOR.Features.MainMenu;
using RENLELOR.Features.MainMenu.Panels;
using RENLELOR.Features.Screens;
using TORREBEX.UI;
using TORREBEX.UI.Components;
using TORREBEX.UI.Features.MainMenu.Datas;
using TORREBEX.UI.Management;
using Xunit;

namespace Elrenex.Tests.U
{
    [Collection("U")]
    public sealed class WorldTests
    {
        // J47: the world panel loads its five categories through the world panel data controller; a world's detail shows its upload date.
        [Fact]
        public void J47_WorldPanelLoadsItsCategories() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            ui.SignIn("ann@mail.test", "Ann");
            var alert = ui.Await(UiFixture.Shown<ScreenManager>().Show<AlertDialogScreen>());
            var center = ui.Await(UiFixture.Shown<WindowManager>().Show<CenterWindow>(false, new WindowConfig(), alert));
            var panel = ui.Await(UiFixture.Shown<PanelManager>().Show<WorldPanel>(center.transform));
            var worlds = panel.GetComponentInChildren<WorldPanelController>();

            List<WorldCategoryGridData> Categories() => UiFixture.Field<List<WorldCategoryGridData>>(worlds, "_worldCategoriesData");
            ui.Until(() => Categories().Count == 5 && Categories().Any(c => c.worlds.Any(w => w.WorldId == "w-venue")), 10, "categories");
            Assert.Equal(new[] { "Top trending", "Popular Worlds", "Favorite Worlds", "Recommended For You", "Recently Join Worlds" },
                Categories().Select(c => c.categoryName));

            // A world's detail shows when it was uploaded: the backend keeps the time it stored the world.
            WorldGridData Recommended() => Categories().Single(c => c.categoryName == "Recommended For You").worlds.FirstOrDefault(w => w.WorldId == "w-venue");
            ui.Until(() => Recommended() != null, 10, "recommended world");
            var venue = Recommended();
            var detail = ui.Await(UiFixture.Shown<WindowManager>().Show<WorldDetailWindow>()).GetComponent<WorldDetailController>();
            detail.SetData(venue);
            var model = UiFixture.Field<WorldDetailViewModel>(detail, "_worldDetailViewModel");
            Assert.Equal(System.DateTime.Now.ToString("MMM dd, yyyy", new System.Globalization.CultureInfo("en-US")), model.UploadDate);
        });
    }
}
