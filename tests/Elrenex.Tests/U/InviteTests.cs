using EnhancedUI.EnhancedScroller;
using Elrenex.Backend;
using Elrenex.Shared.Datas;
using RENLELOR.Features.MainMenu.Profiles;
using RENLELOR.Features.Popups;
using TORREBEX.UI.Components;
using TORREBEX.UI.Management;
using UnityEngine.UI;
using Xunit;
using AlertType = RENLELOR.Features.Popups.AlertType;

namespace Elrenex.Tests.U
{
    [Collection("U")]
    public sealed class InviteTests
    {
        // J51: the invite popup lists my friends; choosing one and confirming sends the world invitation, or shares the
        // avatar, and shows the success dialog. An invitation the backend refuses (a world it does not know) shows its
        // message as an error.
        [Fact]
        public void J51_InvitePopupInvitesAFriendToAWorldOrSharesAnAvatar() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            var me = ui.SignIn("ann@mail.test", "Ann");
            var (bob, _) = ui.OtherUser("bob@mail.test", "Bob");
            lock (ui.Backend.Store.Lock) ui.Backend.Store.Friendships.Add(BackendStore.Pair(me, bob));
            var center = ui.ShowCenterWindow();
            var popups = UiFixture.Shown<PopupManager>();

            AlertDialogPopup Invite(PopupConfig config) =>
                InviteFriend(ui, ui.Await(popups.Show<InviteFriendPopup>(center.transform, false, config)).GetComponent<InviteFriendPopupController>(), bob);

            // As the world row's and the avatar row's invite buttons open it.
            PopupConfig World(string id) => new PopupConfig { Title = "World", Content = new WorldInviteBody { WorldId = id, WorldName = "Neon Venue" } };
            Assert.Equal(AlertType.Success, Invite(World("w-venue")).Type);
            lock (ui.Backend.Store.Lock)
                Assert.Contains(ui.Backend.Store.WorldInvites.Values, i => i.SenderId == me && i.ReceiverId == bob && i.WorldId == "w-venue");

            ui.Await(popups.HideAll());
            Assert.Equal(AlertType.Success, Invite(new PopupConfig { Title = "Avatar", Content = new AvatarInviteBody { ShareAvatarId = "av-1" } }).Type);
            lock (ui.Backend.Store.Lock)
                Assert.Contains(ui.Backend.Store.Notifications, n => (string)n["receiverId"] == bob && (string)n["actionType"] == "avatar.shared" && (string)n["entityId"] == "av-1");

            ui.Await(popups.HideAll());
            var refused = Invite(World("w-gone"));
            Assert.Equal(AlertType.Error, refused.Type);
            Assert.Equal("World w-gone not found", refused.Message);
        });

        /// <summary>Chooses the listed friend in the invite popup, confirms, and returns the result dialog.</summary>
        internal static AlertDialogPopup InviteFriend(UiFixture ui, InviteFriendPopupController popup, string friendId)
        {
            var scroller = UiFixture.Field<EnhancedScroller>(popup, "_scrollerListFriends");
            ui.Until(() => (scroller.GetCellViewAtDataIndex(0) as InviteFriendItemCellView)?.colCellViews[0].FriendDataSelect?.UserId == friendId, 10, "friend listed");
            var friend = ((InviteFriendItemCellView)scroller.GetCellViewAtDataIndex(0)).colCellViews[0];
            UiFixture.Field<Button>(friend, "_btnSelected").onClick.Invoke();
            ui.Until(() => UiFixture.Shown<ProfileConfirmPopup>()?.OnActionConfirm != null, 10, "confirm popup");
            UiFixture.Field<Button>(UiFixture.Shown<ProfileConfirmPopup>(), "_btnConfirm").onClick.Invoke();
            ui.Until(() => UiFixture.Shown<AlertDialogPopup>() != null, 10, "result dialog");
            return UiFixture.Shown<AlertDialogPopup>();
        }
    }
}
