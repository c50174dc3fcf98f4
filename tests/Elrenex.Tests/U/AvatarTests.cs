using System.Collections.Generic;
using System.Linq;
using Elrenex.Backend;
using EnhancedUI.EnhancedScroller;
using RENLELOR.Features.MainMenu.Avatars;
using RENLELOR.Features.MainMenu.Profiles;
using TORREBEX.UI.Features.MainMenu.Datas;
using TORREBEX.UI.Management;
using UnityEngine;
using VContainer;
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
            var center = ui.ShowCenterWindow();
            var panel = ui.Await(UiFixture.Shown<PanelManager>().Show<AvatarPanel>(center.transform));
            var avatars = panel.GetComponent<AvatarPanelController>();

            List<AvatarCategoryGridData> Categories() => UiFixture.Field<List<AvatarCategoryGridData>>(avatars, "_avatarCategoriesData");
            ui.Until(() => Categories().Any(c => c.avatars.Any(a => a.id == "av-1")), 10, "explore avatars");
            var explore = UiFixture.Field<UnityEngine.UI.Toggle>(avatars, "_toggleExploreAvatar");
            Assert.True(explore.isOn);
            // The Explore and My tabs are one group: choosing My turns Explore off.
            UiFixture.Field<UnityEngine.UI.Toggle>(avatars, "_toggleMyAvatar").isOn = true;
            Assert.False(explore.isOn);
        });

        // J48: copying a selected avatar (as the panel does to list it in another category) leaves its row selected.
        [Fact]
        public void J48_CopyOfASelectedAvatarLeavesItsRowSelected() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            var center = ui.ShowCenterWindow();
            var panel = ui.Await(UiFixture.Shown<PanelManager>().Show<AvatarPanel>(center.transform));
            var rows = UiFixture.Field<EnhancedScroller>(panel.GetComponent<AvatarPanelController>(), "_scrollerCategories");
            AvatarItemViewModel Row() => (rows.GetCellViewAtDataIndex(0) as AvatarCategoriesCellView)?.rowCellViews[0].AvatarItemViewModel;
            ui.Until(() => Row()?.AvatarVersionsResponse?.id == "av-1", 10, "avatar row");

            var avatar = (AvatarGridData)Row().AvatarVersionsResponse;
            avatar.Selected = true;
            avatar.Clone();
            Assert.True(Row().IsSelected);
        });

        // J48: sharing an avatar from its row with a friend shows the success message formatted as the world invite's
        // (the avatar's invite body carries no name, so it names none).
        [Fact]
        public void J48_AvatarSharedFromItsRowShowsTheSuccessMessage() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            var me = ui.SignIn("ann@mail.test", "Ann");
            var (bob, _) = ui.OtherUser("bob@mail.test", "Bob");
            lock (ui.Backend.Store.Lock) ui.Backend.Store.Friendships.Add(BackendStore.Pair(me, bob));
            var center = ui.ShowCenterWindow();
            var panel = ui.Await(UiFixture.Shown<PanelManager>().Show<AvatarPanel>(center.transform));
            var rows = UiFixture.Field<EnhancedScroller>(panel.GetComponent<AvatarPanelController>(), "_scrollerCategories");
            AvatarItemViewModel Row() => (rows.GetCellViewAtDataIndex(0) as AvatarCategoriesCellView)?.rowCellViews[0].AvatarItemViewModel;
            ui.Until(() => Row()?.AvatarVersionsResponse?.id == "av-1", 10, "avatar row");

            Row().HandlerPointerClickInvite();
            ui.Until(() => UiFixture.Shown<InviteFriendPopupController>() != null, 10, "invite popup");
            Assert.Equal("Your invitation to \"\" has been sent.", InviteTests.InviteFriend(ui, UiFixture.Shown<InviteFriendPopupController>(), bob).Message);
        });

        // J72: the avatar preview holds its default model, the one the in-game player loads from Resources, and loads an
        // avatar's model onto it.
        [Fact]
        public void J72_AvatarPreviewLoadsAModel() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            var preview = Elrenex.Shared.VContainer.ClientRootLifetimeScope.Instance.Container.Resolve<RENLELOR.Features.Avatar.AvatarModelPreviewController>();
            var done = false;
            preview.OnActionLoadRpmModelCompleted += () => done = true;
            preview.LoadModelAvatar("http://127.0.0.1:1/avatars/robot.glb");
            ui.Until(() => done, 10, "avatar loaded");
            Assert.Same(UiFixture.Field<GameObject>(UiFixture.Field<LoadRPMModel>(preview, "_loadRpmModel"), "_defaultAvatar"), Resources.Load<GameObject>("RPMDefaultModel"));
        });

        // J72: a model that fails to load still ends the preview's load: the loading cube is taken down and the load's
        // listeners hear that it ended.
        [Fact]
        public void J72_AvatarPreviewEndsAFailedLoad() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            var preview = Elrenex.Shared.VContainer.ClientRootLifetimeScope.Instance.Container.Resolve<RENLELOR.Features.Avatar.AvatarModelPreviewController>();
            var done = false;
            preview.OnActionLoadRpmModelCompleted += () => done = true;
            preview.LoadModelAvatar("http://127.0.0.1:1/avatars/robot.png");
            ui.Until(() => done, 10, "failed load ended");
            Assert.False(UiFixture.Field<GameObject>(UiFixture.Field<LoadRPMModel>(preview, "_loadRpmModel"), "_loadingCube").activeSelf);
        });
    }
}
