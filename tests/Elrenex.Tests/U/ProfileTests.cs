using System.Collections.Generic;
using System.Linq;
using EnhancedUI.EnhancedScroller;
using RENLELOR.Features.MainMenu;
using RENLELOR.Features.MainMenu.Avatars;
using RENLELOR.Features.MainMenu.Profiles;
using RENLELOR.Features.MainMenu.Socials;
using RENLELOR.Features.Popups;
using TORREBEX.UI.Features.MainMenu.Datas;
using TORREBEX.UI.Management;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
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
            var center = ui.ShowCenterWindow();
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

            // The back button returns to my profile: its rows are listed again and the loading popup goes.
            UiFixture.Field<Button>(profile, "_btnBackProfile").onClick.Invoke();
            var scroller = UiFixture.Field<EnhancedScroller>(profile, "_scrollerCategories");
            ui.Until(() => (scroller.GetCellViewAtDataIndex(0) as ProfileHeaderCellView)?.ProfileHeaderViewModel.ProfileID == me, 10, "my profile again");
            ui.Until(() => UiFixture.Shown<LoadingPopup>() == null, 10, "loading hidden");
            Assert.True(UiFixture.Field<List<ProfileGridData>>(profile, "_categoriesProfileData").Count > 1);
        });

        // J50: on another user's profile, the favourite avatars row and its "show all" list that user's avatars, not mine,
        // and so does the list's other category, chosen in its dropdown.
        [Fact]
        public void J50_AnotherUsersAvatarsAndTheirShowAllAreTheirs() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            var me = ui.SignIn("ann@mail.test", "Ann");
            var (bob, _) = ui.OtherUser("bob@mail.test", "Bob");
            lock (ui.Backend.Store.Lock)
            {
                var cat = ui.Backend.Store.FindAvatar("av-1").DeepClone().AsObject();
                cat["id"] = "av-2";
                ui.Backend.Store.Avatars.Add(cat);
                ui.Backend.Store.SelectedAvatars[me] = new List<string> { "av-1" };
                ui.Backend.Store.SelectedAvatars[bob] = new List<string> { "av-2" };
                ui.Backend.Store.Likes[me + "|avatar|av-1"] = System.DateTime.UtcNow;
                ui.Backend.Store.Likes[bob + "|avatar|av-2"] = System.DateTime.UtcNow;
            }
            var center = ui.ShowCenterWindow();
            var profile = ui.Await(UiFixture.Shown<PanelManager>().Show<SocialPanel>(center.transform, false, true)).ProfilePanelController;
            profile.SetInitialProfileUserId(bob);
            var rows = UiFixture.Field<EnhancedScroller>(profile, "_scrollerCategories");
            AvatarCategoriesCellView Favourites() => Enumerable.Range(0, rows.NumberOfCells).Select(rows.GetCellViewAtDataIndex)
                .OfType<AvatarCategoriesCellView>().FirstOrDefault(c => c.name == "[AvatarTab] Favorite Avatars");
            ui.Until(() => Favourites()?.rowCellViews[0].AvatarItemViewModel?.AvatarVersionsResponse != null, 10, "bob's favourites");
            Assert.Equal("av-2", Favourites().rowCellViews[0].AvatarItemViewModel.AvatarVersionsResponse.id);

            UiFixture.Field<Button>(Favourites(), "_btnShowAll").onClick.Invoke();
            var list = UiFixture.Field<List<AvatarGridData>>(profile, "_categoryListAvatarProfileData");
            ui.Until(() => list.Count > 0, 10, "favourites list");
            Assert.Equal("av-2", Assert.Single(list).id);

            UiFixture.Field<TMPro.TMP_Dropdown>(profile, "_dropdownCategoryList").value = 1;
            Assert.Equal("Recently Avatars", UiFixture.Field<string>(profile, "_currentFullCategory"));
            ui.Until(() => list.Count > 0, 10, "recent list");
            Assert.Equal("av-2", Assert.Single(list).id);
        });

        // J50: the header's edit button opens the editor on my profile; a nickname under 8 letters is refused on the
        // form and nothing is sent; a valid one is saved, the editor closes and the header shows the new name.
        [Fact]
        public void J50_EditProfileChecksTheNicknameThenSaves() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            var me = ui.SignIn("ann@mail.test", "ann.lee.vr");
            var center = ui.ShowCenterWindow();
            var profile = ui.Await(UiFixture.Shown<PanelManager>().Show<SocialPanel>(center.transform, false, true)).ProfilePanelController;
            profile.OpenProfile();
            ProfileHeaderCellView Header() => UiFixture.Field<ProfileHeaderCellView>(profile, "_profileHeaderCellView");
            ui.Until(() => Header()?.ProfileHeaderViewModel.ProfileID == me, 10, "my profile");

            UiFixture.Field<Button>(Header(), "_btnEditProfile").onClick.Invoke();
            var editor = UiFixture.Field<ProfileEditController>(profile, "_profileEdit");
            var form = UiFixture.Field<ProfileEditViewModel>(editor, "_profileEditViewModel");
            ui.Until(() => form.NickName == "ann.lee.vr", 10, "editor filled");
            // The bound birthday field shows the stored birthday, day first.
            Assert.Equal("01-01-2000", form.Birthday);

            form.NickName = "ann";
            form.Save();
            ui.Frames(10);
            Assert.True(form.IsInValidNickName);
            lock (ui.Backend.Store.Lock) Assert.Equal("ann.lee.vr", (string)ui.Backend.Store.Profiles[me]["nick_name"]);

            form.NickName = "ann.in.space";
            form.Birthday = "02-03-2001";
            form.Save();
            ui.Until(() => Header().ProfileHeaderViewModel.ProfileName == "ann.in.space", 10, "header renamed");
            Assert.False(editor.gameObject.activeSelf);
            lock (ui.Backend.Store.Lock) Assert.Equal("ann.in.space", (string)ui.Backend.Store.Profiles[me]["nick_name"]);
            // A birthday entered in the bound field is saved with the profile.
            lock (ui.Backend.Store.Lock) Assert.Equal("2001-03-02", (string)ui.Backend.Store.Profiles[me]["birthday"]);
        });

        // J50, J105: the profile of a user who blocked me lists only the blocked header, with their name and their picture
        // (downloaded into the header's image), and none of their tabs.
        [Fact]
        public void J50_ProfileOfAUserWhoBlockedMeShowsTheBlockedHeader() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            var me = ui.SignIn("ann@mail.test", "Ann");
            var (bob, bobToken) = ui.OtherUser("bob@mail.test", "Bob");
            ui.Post("/profile-api/friends/block/" + me, bobToken, "{}");
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(ui.Folder, "bob.png"), new byte[16]);
            lock (ui.Backend.Store.Lock) ui.Backend.Store.Profiles[bob]["thumbnail"] = ui.Backend.BaseUrl + "/files/bob.png";
            var center = ui.ShowCenterWindow();
            var profile = ui.Await(UiFixture.Shown<PanelManager>().Show<SocialPanel>(center.transform, false, true)).ProfilePanelController;

            profile.SetInitialProfileUserId(bob);
            var scroller = UiFixture.Field<EnhancedScroller>(profile, "_scrollerCategories");
            ui.Until(() => scroller.GetCellViewAtDataIndex(0) is ProfileHeaderBlockedCellView, 10, "blocked header");
            Assert.Equal("Bob", UiFixture.Field<TMPro.TextMeshProUGUI>(scroller.GetCellViewAtDataIndex(0), "_nickname").text);
            var picture = UiFixture.Field<Component>(scroller.GetCellViewAtDataIndex(0), "_networkImageAvatarThumb").GetComponent<Image>();
            ui.Until(() => picture != null && picture.sprite != null && picture.sprite.texture != null, 10, "picture");
            Assert.IsType<ProfileHeaderBlockedGridData>(Assert.Single(UiFixture.Field<List<ProfileGridData>>(profile, "_categoriesProfileData")));
        });

        // J50: after choosing one friend and then another, going back returns to the first.
        [Fact]
        public void J50_BackAfterTwoChosenFriendsReturnsToTheFirst() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            var history = Elrenex.Shared.VContainer.ClientRootLifetimeScope.Instance.Container.Resolve<FriendSelectionHistory>();
            history.SelectFriend(1, 0, FriendSelectionHistory.PanelState.Categories, "");
            history.SelectFriend(2, 0, FriendSelectionHistory.PanelState.Categories, "");
            Assert.Equal(1, history.Back().Id);
        });
    }
}
