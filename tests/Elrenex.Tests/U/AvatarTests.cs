using System.Collections.Generic;
using System.Linq;
using RENLELOR.Features.MainMenu;
using RENLELOR.Features.MainMenu.Avatars;
using RENLELOR.Features.Screens;
using TORREBEX.UI;
using TORREBEX.UI.Components;
using TORREBEX.UI.Features.MainMenu.Datas;
using TORREBEX.UI.Management;
using Xunit;

namespace Elrenex.Tests.U
{
    [Collection("U")]
    public sealed class AvatarTests
    {
        // J48: the avatar panel opens on the explore tab and lists the public avatars by category.
        [Fact]
        public void J48_AvatarPanelListsExploreAvatars() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            var alert = ui.Await(UiFixture.Shown<ScreenManager>().Show<AlertDialogScreen>());
            var center = ui.Await(UiFixture.Shown<WindowManager>().Show<CenterWindow>(false, new WindowConfig(), alert));
            var panel = ui.Await(UiFixture.Shown<PanelManager>().Show<AvatarPanel>(center.transform));
            var avatars = panel.GetComponent<AvatarPanelController>();

            List<AvatarCategoryGridData> Categories() => UiFixture.Field<List<AvatarCategoryGridData>>(avatars, "_avatarCategoriesData");
            ui.Until(() => Categories().Any(c => c.avatars.Any(a => a.id == "av-1")), 10, "explore avatars");
            Assert.True(UiFixture.Field<UnityEngine.UI.Toggle>(avatars, "_toggleExploreAvatar").isOn);
        });
    }
}
