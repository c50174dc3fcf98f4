using System.Linq;
using System.Threading.Tasks;
using Elrenex._App.Shared.Datas.ProfileAPI;
using Elrenex.Service.Notification;
using Elrenex.Service.Profile;
using Elrenex.Service.Worlds;
using Xunit;

namespace Elrenex.Tests.A
{
    [Collection("A")]
    public sealed class ServiceClientTests
    {
        // J15: worlds come from the backend by search and id and are cached; an unknown id gives
        // null and is not cached.
        [Fact]
        public Task J15_WorldService() => ApiFixture.Run(async () =>
        {
            await using var f = new ApiFixture();
            await f.SignUpAndSignInAsync("ann@mail.test");
            var worlds = f.Resolve<WorldServiceClient>();

            var found = await worlds.GetListWorldByName("venue");
            Assert.Equal(new[] { "w-venue" }, found.Items.Select(w => w.WorldId));
            var detail = await worlds.GetWorldByID("w-venue");
            Assert.Equal("venue-pack", detail.TemplateKey);
            Assert.True(detail.Metadata.StageLightData.IsStageWorld);
            Assert.True(worlds.TryGetCachedWorldById("w-venue", out var cached));
            Assert.Same(detail, cached);

            Assert.Null(await worlds.GetWorldByID("w-missing"));
            Assert.False(worlds.TryGetCachedWorldById("w-missing", out _));
        });

        // J16: a profile without a nickname is refused; one with it is created, read, updated
        // (the cached self profile is dropped) and found by search; an update the server refuses
        // is not announced as saved.
        [Fact]
        public Task J16_ProfileService() => ApiFixture.Run(async () =>
        {
            await using var f = new ApiFixture();
            var me = await f.SignUpAndSignInAsync("ann@mail.test");
            var profiles = f.Resolve<ProfileServiceClient>();
            ProfileData announced = null;
            profiles.OnProfileServiceUpdated += saved => announced = saved;

            // No profile exists yet, so the server refuses the update.
            await profiles.UpdateProfile(new ProfileData { UserId = me, Bio = "too early" });
            Assert.Null(announced);

            var refused = await profiles.CreateNewProfileAsync(new ProfileDataBase { NickName = "", Gender = "FEMALE" });
            Assert.Equal("error", refused.Status);
            Assert.Equal(400, refused.StatusCode);

            var created = await profiles.CreateNewProfileAsync(new ProfileDataBase { NickName = "Annie", Gender = "FEMALE", Nation = "Vietnam", Birthday = "2000-01-02" });
            Assert.Equal(200, created.StatusCode);
            Assert.Equal("Annie", (await profiles.GetProfile()).NickName);
            var updated = await profiles.UpdateProfileAsync(new ProfileData { UserId = me, Bio = "hello" });
            Assert.True(updated.IsSuccess);
            Assert.Equal("hello", (await profiles.GetProfile()).Bio);
            await profiles.UpdateProfile(new ProfileData { UserId = me, Bio = "hello again" });
            Assert.Equal("hello again", announced?.Bio);
            var search = await profiles.GetListProfileSearchAsync("ann", 10, 0);
            Assert.Equal(me, search.Data.Items.Single().UserId);
        });

        // J17: an invitation is accepted once ("accepted" the second time), the friend is listed,
        // and blocking ends the friendship.
        [Fact]
        public Task J17_FriendService() => ApiFixture.Run(async () =>
        {
            await using var f = new ApiFixture();
            var ann = await f.SignUpAndSignInAsync("ann@mail.test");
            var friends = f.Resolve<FriendServiceClient>();
            var bob = await f.SignUpAndSignInAsync("bob@mail.test");
            Assert.True((await friends.SendInviteFriendRequest(bob, ann)).IsSuccess);

            await f.SignInAsync("ann@mail.test");
            var requests = await friends.GetListFriendRequests();
            var invite = requests.Data.Items.Single();
            Assert.Equal(bob, invite.SenderId);
            Assert.Equal("success", await friends.AcceptFriendRequest(ann, bob, invite.InviteId));
            Assert.Equal("accepted", await friends.AcceptFriendRequest(ann, bob, invite.InviteId));
            Assert.Equal(bob, (await friends.GetListFriendsAsync("all")).Data.Items.Single().UserId);
            Assert.True((await friends.CheckFriendshipAsync(bob)).Data[bob]);

            Assert.False(string.IsNullOrEmpty(await friends.BlockFriendRequest(bob)));
            Assert.False((await friends.CheckFriendshipAsync(bob)).Data[bob]);
            Assert.Equal(bob, (await friends.GetListFriendBlocked()).Data.Items.Single().UserId);
        });

        // J19: a friend request arrives as a notification: listed, counted unread, marked read,
        // deleted; an unknown id is refused; signed out, the server's error gives no list.
        [Fact]
        public Task J19_NotificationService() => ApiFixture.Run(async () =>
        {
            await using var f = new ApiFixture();
            var notifications = f.Resolve<NotificationServiceClient>();
            Assert.Null(await notifications.GetAllNotificationsAsync(10, "social"));
            var ann = await f.SignUpAndSignInAsync("ann@mail.test");
            var bob = await f.SignUpAndSignInAsync("bob@mail.test");
            await f.Resolve<FriendServiceClient>().SendInviteFriendRequest(bob, ann);
            await f.SignInAsync("ann@mail.test");

            var list = await notifications.GetAllNotificationsAsync(10, "social");
            var request = list.Items.Single();
            Assert.Equal("friend.requested", request.actionType);
            Assert.Equal(1, await notifications.GetNotificationUnReadCountAsync("social"));
            Assert.False(await notifications.UpdateReadStatusForNotificationAsync("ntf-unknown"));
            Assert.True(await notifications.UpdateReadStatusForNotificationAsync(request.notificationId));
            Assert.Equal(0, await notifications.GetNotificationUnReadCountAsync("social"));
            Assert.True(await notifications.DeleteNotificationByIdAsync(request.notificationId));
            Assert.Null(await notifications.GetAllNotificationsAsync(10, "social"));
        });
    }
}
