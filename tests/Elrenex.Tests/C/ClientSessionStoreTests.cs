/*
 * Builds a ClientDataStorage by hand and checks what it keeps for the signed-in user. It checks
 * the access token, the login and profile events, the nickName and userId PlayerPrefs keys, and
 * that settings exist for the user once a profile is set. Last, it feeds in an avatar_changed
 * message for another user and expects no current avatar. The static handlers are removed and the
 * object destroyed in finally, so later tests do not see them.
 */
using System;
using Elrenex._App.Shared.Datas.ProfileAPI;
using Elrenex.Core.Settings;
using Elrenex.Host;
using Elrenex.Shared.DataStorage;
using Elrenex.Shared.WebSocket;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.C
{
    public sealed class ClientSessionStoreTests
    {
        // J67: the session store keeps the token and the profile, saves the user's settings under their id (so the
        // next sign-in loads them instead of defaults), and ignores an avatar-changed message for another user.
        [Fact]
        public void SessionKeepsTokenProfileAndSettingsPerUser()
        {
            // A fresh random id makes CheckNewUserId start true, whatever settings earlier runs
            // left behind.
            var userId = "user-" + Guid.NewGuid().ToString("N");
            var go = new GameObject("session");
            go.SetActive(false);
            var settings = go.AddComponent<GlobalSettingsManager>();
            var socket = go.AddComponent<WebSocketManager>();
            var store = go.AddComponent<ClientDataStorage>();
            // The store's private fields are set by name while the object is inactive, so they are
            // in place before activation runs its Unity callbacks.
            SceneBuilder.Set(store, "_webSocketManager", socket);
            SceneBuilder.Set(store, "_globalSettingsManager", settings);
            var loggedIn = 0;
            ProfileData told = null;
            Action onLogin = () => loggedIn++;
            Action<ProfileData> onProfile = p => told = p;
            ClientDataStorage.OnPlayerLoggedIn += onLogin;
            ClientDataStorage.OnSetProfile += onProfile;
            try
            {
                go.SetActive(true);
                store.SetUserAccessToken("token-1");
                Assert.Equal("token-1", store.UserAccessToken);
                Assert.Equal(1, loggedIn);

                Assert.True(UserSettingsIO.CheckNewUserId(userId));
                var profile = new ProfileData { UserId = userId, NickName = "Nova" };
                store.SetProfile(profile);
                Assert.Same(profile, store.PlayerProfile);
                Assert.Same(profile, told);
                Assert.Equal("Nova", PlayerPrefs.GetString("nickName"));
                Assert.Equal(userId, PlayerPrefs.GetString("userId"));
                // The id is no longer new after SetProfile, which shows that settings were saved
                // under it.
                Assert.False(UserSettingsIO.CheckNewUserId(userId));

                // Feeds raw JSON into the socket's receive path directly; no connection is opened.
                socket.OnMessageReceived("{\"event\":\"avatar_changed\",\"user_id\":\"someone-else\",\"avatar_id\":\"av-9\"}");
                Assert.Null(store.CurrentAvatar);
            }
            finally
            {
                // The events are static and outlive the destroyed object, so leaving these
                // handlers attached would count logins in other tests.
                ClientDataStorage.OnPlayerLoggedIn -= onLogin;
                ClientDataStorage.OnSetProfile -= onProfile;
                UnityEngine.Object.DestroyImmediate(go);
            }
        }
    }
}
