using System.Collections.Generic;
using System.Linq;
using EnhancedUI.EnhancedScroller;
using Elrenex.Host;
using Elrenex.Features.Client.Notifications;
using RENLELOR.Features.MainMenu.Notification;
using RENLELOR.Features.MainMenu.Notifications;
using RENLELOR.Features.MainMenu.Panels;
using RENLELOR.Features.MainMenu.Settings;
using RENLELOR.Features.Notification;
using RENLELOR.Features.Popups;
using TMPro;
using TORREBEX.UI;
using TORREBEX.UI.Management;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Elrenex.Tests.U
{
    [Collection("U")]
    public sealed class NotificationTests
    {
        // J52: the floating icon counts the unread notifications; its click opens the menu on the notification panel,
        // which lists the friend request; accepting it in its row makes the two friends and marks it read, with no
        // error dialog; deleting the row removes it.
        [Fact]
        public void J52_NotificationIconOpensTheListAndARequestIsAccepted() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            var me = ui.SignIn("ann@mail.test", "Ann");
            var (bob, bobToken) = ui.OtherUser("bob@mail.test", "Bob");
            ui.Post("/profile-api/friends/invite", bobToken, "{\"friendId\":\"" + me + "\"}");

            // As UIController shows it once the components are set up.
            var icon = ui.Await(UiFixture.Shown<ScreenManager>().Show<NotificationScreen>(false, new ScreenConfig()));
            icon.Setup();
            var count = UiFixture.Field<TextMeshProUGUI>(icon, "_notificationCountText");
            ui.Until(() => count.text == "1", 10, "unread count");

            UiFixture.Field<Button>(icon, "_notificationButton").onClick.Invoke();
            ui.Until(() => UiFixture.Shown<NotificationPanel>() != null, 10, "notification panel");
            var scroller = UiFixture.Shown<NotificationPanel>().GetComponent<NotificationListManager>()
                .GetComponentsInChildren<EnhancedScroller>().First();
            ui.Until(() => scroller.GetCellViewAtDataIndex(0) is NotificationCellView, 10, "friend request row");
            var row = UiFixture.Field<NotificationItemViewModel>(scroller.GetCellViewAtDataIndex(0), "viewModel");
            var request = Assert.IsType<FriendInviteInfo>(row.NotificationData);
            Assert.Equal(bob, request.senderId);

            row.HandlerPointerClickAccepted();
            ui.Until(() => request.actionStatus == "accepted", 10, "request accepted");
            lock (ui.Backend.Store.Lock)
            {
                Assert.True(ui.Backend.Store.AreFriends(me, bob));
                Assert.True((bool)ui.Backend.Store.Notifications.Single(n => (string)n["receiverId"] == me)["isRead"]);
            }
            Assert.True(request.isRead);
            ui.Frames(10);
            Assert.Null(UiFixture.Shown<AlertDialogPopup>());

            UiFixture.Field<NotificationItemViewModel>(scroller.GetCellViewAtDataIndex(0), "viewModel").HandlerPointerClickDeleteNotification();
            ui.Until(() => scroller.NumberOfCells == 0, 10, "row deleted");
            lock (ui.Backend.Store.Lock) Assert.DoesNotContain(ui.Backend.Store.Notifications, n => (string)n["receiverId"] == me);
        });
    }
}
