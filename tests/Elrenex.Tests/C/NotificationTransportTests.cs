/*
 * Feeds raw socket messages straight into a notification scheduler on a bare GameObject and
 * records what its events raise, then signs in through the UI fixture and checks that the client
 * opens one Socket.IO connection to the test backend. The first test builds and destroys its own
 * object without running any frames. The second test runs inside the shared play fixture.
 */
using System.Collections.Generic;
using Elrenex._App.Shared.Datas.Notification;
using Elrenex.Features.Client.Notifications;
using Elrenex.Shared.SocketIO;
using Elrenex.Shared.WebSocket.Notifications;
using Elrenex.Tests.U;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.C
{
    [Collection("U")]
    public sealed class NotificationTransportTests
    {
        /// <summary>
        /// Builds the message by plain concatenation, so the arguments must not contain quotes. The
        /// invitation id is derived from the notification id: "n1" gives "inv-n1", which is the key
        /// the assertions look up later.
        /// </summary>
        private static string FriendMessage(string id, string actionType, string status) =>
            "{\"event\":\"notification\",\"data\":{\"notificationId\":\"" + id + "\",\"actionType\":\"" + actionType +
            "\",\"actionStatus\":\"" + status + "\",\"isActionable\":true,\"invitationId\":\"inv-" + id + "\",\"senderId\":\"u2\"}}";

        // J66: socket messages are routed by action type and by event name: a friend request is kept by its
        // invitation id and counted while pending (the server sends "pending"), a world invite and a match_found
        // raise their events, and a message without data is dropped.
        [Fact]
        public void SocketMessagesAreRoutedToEventsAndInvitations()
        {
            var go = new GameObject("notifications");
            // The data manager sits on the same object as the scheduler, so the single
            // DestroyImmediate in the finally block removes both.
            go.AddComponent<NotificationDataManager>();
            var scheduler = go.AddComponent<NotificationScheduler>();
            var friendUpdates = new List<FriendInviteInfo>();
            var worldJoins = new List<WorldInviteData>();
            var matches = new List<NotificationSocketData<MatchFoundData>>();
            // Each event handler is a list's Add method, so every raise is recorded as one entry
            // and the counts below are raise counts.
            scheduler.OnFriendInvitationsUpdated += friendUpdates.Add;
            scheduler.OnNewWorldJoinNotificationReceived += worldJoins.Add;
            scheduler.OnNewMatchMakingNotificationReceived += matches.Add;
            try
            {
                scheduler.Add(FriendMessage("n1", EventInfo.FRIENDS_INVITE, EventInfo.NOTIFICATION_ACTION_PENDING));
                scheduler.Add(FriendMessage("n2", EventInfo.FRIENDS_INVITE, EventInfo.NOTIFICATION_ACTION_PENDING));
                // Reuses the id n2 with the accepted status; the asserts below show it overwrites
                // the stored inv-n2 entry, which is why only one invitation is still pending.
                scheduler.Add(FriendMessage("n2", EventInfo.FRIENDS_ACCEPTED, EventInfo.NOTIFICATION_ACTION_ACCEPTED));
                scheduler.Add("{\"event\":\"notification\",\"data\":{\"notificationId\":\"n3\",\"actionType\":\"world.invite.join\",\"metadata\":\"{}\"}}");
                scheduler.Add("{\"event\":\"match_found\",\"data\":{\"type\":\"match_found\",\"data\":{\"success\":true,\"session\":\"w1_Europe_1\",\"worldId\":\"w1\"}}}", true);
                // The literal JSON null has no data field and must be ignored without an
                // exception.
                scheduler.Add("null");

                // Three friend messages give three update raises, one for each call, including the
                // update to n2.
                Assert.Equal(3, friendUpdates.Count);
                Assert.Equal("n1", scheduler.GetInvitationById("inv-n1").notificationId);
                Assert.Equal(EventInfo.NOTIFICATION_ACTION_ACCEPTED, scheduler.GetInvitationById("inv-n2").actionStatus);
                Assert.Equal(1, scheduler.GetPendingInvitationsCount());
                Assert.Single(worldJoins);
                Assert.Equal("w1_Europe_1", Assert.Single(matches).data.session);
                // Six calls leave four list items, so the list does not hold one entry for every
                // call.
                Assert.Equal(4, scheduler.GetList().Items.Count);
            }
            finally
            {
                Object.DestroyImmediate(go);
            }
        }

        // J66: signing in connects the client's Socket.IO (SocketIoConnector on the client root scope) to the backend,
        // beside the plain notification WebSocket.
        [Fact]
        public void SignInConnectsSocketIo() => UiFixture.Play(ui =>
        {
            ui.Frames(2);
            var me = ui.SignIn("ann@mail.test", "Ann");
            var connector = UiFixture.Shown<SocketIoConnector>();
            // Reads the connector's private flag through the fixture's reflection helper, since
            // the test has no public way to observe the connection.
            ui.Until(() => UiFixture.Field<bool>(connector, "_isSocketConnected"), 20, "Socket.IO connected");
            // Expects exactly one open connection for this user, so a second connect on sign-in
            // would fail the test.
            Assert.Equal(1, ui.Backend.OpenSocketIoCount(me));
        });
    }
}
