using System.Collections.Generic;
using System.Linq;
using EnhancedUI.EnhancedScroller;
using VContainer;
using Elrenex.Shared.WebSocket;
using Elrenex.Shared.VContainer;
using Elrenex.Core.Ioc;
using Elrenex.Core.ElrenexApiSdk;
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
        // which lists every friend request, the one pushed before it opened too; accepting it in its row makes the two friends and marks it read, with no
        // error dialog; deleting the row removes it.
        [Fact]
        public void J52_NotificationIconOpensTheListAndARequestIsAccepted() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            var me = ui.SignIn("ann@mail.test", "Ann");
            foreach (var name in new[] { "Cid", "Dee", "Eve" })
                ui.Post("/profile-api/friends/invite", ui.OtherUser(name + "@mail.test", name).token, "{\"friendId\":\"" + me + "\"}");
            // As the login connects it once signed in: the socket pushes Bob's request to the client before the list opens.
            var api = RootLifeTimeScope.Instance.Container.Resolve<ElrenexApi>();
            var socket = ClientRootLifetimeScope.Instance.Container.Resolve<WebSocketManager>();
            Assert.True(ui.Await(socket.ConnectWithHandlersAsync("Authorization", "Bearer " + ui.Await(api.TokenStorage.LoadAsync()).AccessToken)));
            var (bob, bobToken) = ui.OtherUser("bob@mail.test", "Bob");
            ui.Post("/profile-api/friends/invite", bobToken, "{\"friendId\":\"" + me + "\"}");
            var data = ClientRootLifetimeScope.Instance.Container.Resolve<NotificationDataManager>();
            ui.Until(() => data.GetNotificationsByService("social").Count == 1, 10, "pushed request");

            // As UIController shows it once the components are set up.
            var icon = ui.Await(UiFixture.Shown<ScreenManager>().Show<NotificationScreen>(false, new ScreenConfig()));
            icon.Setup();
            var count = UiFixture.Field<TextMeshProUGUI>(icon, "_notificationCountText");
            ui.Until(() => count.text == "4", 10, "unread count");

            UiFixture.Field<Button>(icon, "_notificationButton").onClick.Invoke();
            ui.Until(() => UiFixture.Shown<NotificationPanel>() != null, 10, "notification panel");
            var scroller = UiFixture.Shown<NotificationPanel>().GetComponent<NotificationListManager>()
                .GetComponentsInChildren<EnhancedScroller>().First();
            ui.Until(() => scroller.GetCellViewAtDataIndex(3) is NotificationCellView, 10, "all four requests listed");
            ui.Frames(10);
            Assert.Equal(4, scroller.NumberOfCells);
            var row = UiFixture.Field<NotificationItemViewModel>(scroller.GetCellViewAtDataIndex(0), "viewModel");
            var request = Assert.IsType<FriendInviteInfo>(row.NotificationData);
            Assert.Equal(bob, request.senderId);

            row.HandlerPointerClickAccepted();
            ui.Until(() => request.actionStatus == "accepted", 10, "request accepted");
            lock (ui.Backend.Store.Lock)
            {
                Assert.True(ui.Backend.Store.AreFriends(me, bob));
                Assert.True((bool)ui.Backend.Store.Notifications.Single(n => (string)n["senderId"] == bob)["isRead"]);
            }
            Assert.True(request.isRead);
            ui.Frames(10);
            Assert.Null(UiFixture.Shown<AlertDialogPopup>());

            UiFixture.Field<NotificationItemViewModel>(scroller.GetCellViewAtDataIndex(0), "viewModel").HandlerPointerClickDeleteNotification();
            ui.Until(() => scroller.NumberOfCells == 3, 10, "row deleted");
            lock (ui.Backend.Store.Lock) Assert.DoesNotContain(ui.Backend.Store.Notifications, n => (string)n["senderId"] == bob);
        });

        // J52: marking some notifications read in bulk (as "mark all as read" does with the open list's unread ones)
        // marks those read and leaves the others unread, in the cached list as on the server.
        [Fact]
        public void J52_BulkReadMarksOnlyTheGivenNotifications() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            var me = ui.SignIn("ann@mail.test", "Ann");
            foreach (var name in new[] { "Cid", "Dee", "Eve" })
                ui.Post("/profile-api/friends/invite", ui.OtherUser(name + "@mail.test", name).token, "{\"friendId\":\"" + me + "\"}");
            var data = ClientRootLifetimeScope.Instance.Container.Resolve<NotificationDataManager>();
            var loaded = ui.Await(data.LoadNewNotifications());
            Assert.Equal(3, loaded.Count);

            var read = loaded[0].notificationId;
            Assert.True(ui.Await(data.UpdateReadBulkNotificationsAsync(new List<string> { read })));
            Assert.Equal(new[] { read }, data.GetNotificationsByService().Where(n => n.isRead).Select(n => n.notificationId));
            lock (ui.Backend.Store.Lock)
                Assert.Equal(2, ui.Backend.Store.Notifications.Count(n => (string)n["receiverId"] == me && (bool?)n["isRead"] != true));
        });
    }
}
