using Elrenex.Host;
using RENLELOR.Features.MainMenu;
using RENLELOR.Features.MainMenu.Profiles;
using RENLELOR.Features.MainMenu.Socials;
using RENLELOR.Features.Popups;
using RENLELOR.Features.Screens;
using TORREBEX.UI;
using TORREBEX.UI.Components;
using TORREBEX.UI.Management;
using UnityEngine.UI;
using Xunit;

namespace Elrenex.Tests.U
{
    [Collection("U")]
    public sealed class ProfileTests
    {
        // J50: the social panel opens on my own profile; another user's profile shows them as a stranger, and its
        // follow button, once confirmed, follows them and the reloaded header offers "Unfollow".
        [Fact]
        public void J50_ProfileShowsAnotherUserAndFollowsThem() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            var me = ui.SignIn("ann@mail.test", "Ann");
            var (bob, _) = ui.OtherUser("bob@mail.test", "Bob");
            var alert = ui.Await(UiFixture.Shown<ScreenManager>().Show<AlertDialogScreen>());
            var center = ui.Await(UiFixture.Shown<WindowManager>().Show<CenterWindow>(false, new WindowConfig(), alert));
            // As the left window's social tab shows it.
            var social = ui.Await(UiFixture.Shown<PanelManager>().Show<SocialPanel>(center.transform, false, true));
            var profile = social.ProfilePanelController;
            profile.OpenProfile();
            ProfileHeaderViewModel Header() => UiFixture.Field<ProfileHeaderCellView>(profile, "_profileHeaderCellView")?.ProfileHeaderViewModel;
            ui.Until(() => Header()?.ProfileID == me, 10, "my profile");
            Assert.True(Header().IsMyProfile);

            profile.SetInitialProfileUserId(bob);
            ui.Until(() => Header()?.ProfileID == bob, 10, "bob's profile");
            Assert.False(Header().IsMyProfile);
            Assert.Equal("StrangerUser", Header().FriendType);
            Assert.False(Header().IsFollow);

            Header().HandleOnClickFollow();
            ui.Until(() => UiFixture.Shown<ProfileConfirmPopup>()?.OnActionConfirm != null, 10, "confirm popup");
            UiFixture.Field<Button>(UiFixture.Shown<ProfileConfirmPopup>(), "_btnConfirm").onClick.Invoke();
            ui.Until(() => Header()?.IsFollow == true, 10, "followed");
            Assert.Equal("Unfollow", Header().FollowState);
            lock (ui.Backend.Store.Lock) Assert.Contains(me + "|" + bob, ui.Backend.Store.Follows);
        }, ui =>
        {
            // As in the social panel prefab: the profile list's header cell.
            var profile = ClientUi.Prefabs[typeof(SocialPanel)].GetComponent<ProfilePanelController>();
            SceneBuilder.Set(profile, "_headerCellViewPrefab", ClientUi.Prefab<ProfileHeaderCellView>(ui.Scene, profile.gameObject));
        });
    }
}
