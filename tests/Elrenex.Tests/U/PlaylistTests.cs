/*
 * Checks that the world playlist panel flattens every playlist's songs into one scroller list each
 * time the panel is shown.
 */
using System.Collections.Generic;
using Elrenex._App.Core._Shared.WORLD_PLAYLIST.Scripts;
using RENLELOR.Features.MainMenu.WorldPlayListPanel;
using TORREBEX.UI.Management;
using Xunit;

namespace Elrenex.Tests.U
{
    [Collection("U")]
    public sealed class PlaylistTests
    {
        // J54: the world playlist panel lists the songs of every playlist of the world, in order, each time it opens, a row each.
        [Fact]
        public void J54_PlaylistPanelListsTheWorldsSongs() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            var center = ui.ShowCenterWindow();
            var panels = UiFixture.Shown<PanelManager>();
            var panel = ui.Await(panels.Show<WorldPlayListPanel>(center.transform));
            var controller = panel.GetComponent<WorldPlayListPanelController>();
            // The scroller argument is passed as null, and with an empty storage the panel reports
            // no cells.
            Assert.Equal(0, controller.GetNumberOfCells(null));

            var storage = UiFixture.Field<PlaylistDataStorage>(controller, "_playlistDataStorage");
            // Songs are added straight into the storage the controller holds. The panel is then
            // hidden and shown again because its list is built on opening.
            storage.WorldPlayList.Add(new WorldPlayListData { playlist_id = "p1", songs = new List<SongData> { new SongData { id = "s1" }, new SongData { id = "s2" } } });
            storage.WorldPlayList.Add(new WorldPlayListData { playlist_id = "p2", songs = new List<SongData> { new SongData { id = "s3" } } });
            ui.Await(panels.Hide<WorldPlayListPanel>());
            panel = ui.Await(panels.Show<WorldPlayListPanel>(center.transform));
            ui.Frames(2);

            // Two playlists of two and one songs give 3 cells: s1, s2, s3 in playlist order. The
            // cell at data index 2 is a song item view.
            Assert.Equal(3, controller.GetNumberOfCells(null));
            Assert.Equal(new[] { "s1", "s2", "s3" }, UiFixture.Field<List<SongData>>(controller, "_worldPlayListDatas").ConvertAll(s => s.id));
            Assert.IsType<UI_WorldPlayListItemCellView>(UiFixture.Field<EnhancedUI.EnhancedScroller.EnhancedScroller>(controller, "_scrollerCategories").GetCellViewAtDataIndex(2));
        });
    }
}
