using System.Diagnostics;
using System.Threading;
using _App.Features.CLIENT.SETUP_CLIENT.Scripts;
using Elrenex.Features.Client.Runner;
using Elrenex.Host;
using Elrenex.Shared.Utils;
using Elrenex.Shared.WebSocket;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.C
{
    public sealed class LogoutTests
    {
        // J62: logging out (here without the API call) clears the auto-login, intro and device-code prefs, destroys
        // the objects kept across scenes (cameras a frame later), reloads the loading and client scenes and hands
        // control back to the mouse cursor.
        [Fact]
        public void LogoutResetsPrefsKeptObjectsAndControl()
        {
            Constant.SetIsAutoLogin(true);
            Constant.SetActivePlayIntro(true);
            Constant.SetDeviceByCodeId("device-1");
            var kept = new GameObject("kept").AddComponent<DontDestroyKeeper>();
            var keptCamera = new GameObject("old camera");
            keptCamera.AddComponent<Camera>();
            keptCamera.AddComponent<DontDestroyKeeper>();

            var go = new GameObject("client runner");
            go.SetActive(false);
            var reticle = go.AddComponent<ReticleManager>();
            var runner = go.AddComponent<ClientRunner>();
            SceneBuilder.Set(runner, "_webSocketManager", go.AddComponent<WebSocketManager>());
            SceneBuilder.Set(runner, "_reticleManager", reticle);
            SceneBuilder.Set(runner, "_notificationScheduler", go.AddComponent<Elrenex.Features.Client.Notifications.NotificationScheduler>());
            try
            {
                go.SetActive(true);
                EngineLoop.Tick();
                reticle.SetControlMode(ReticleManager.ControlMode.Reticle);

                runner.Logout(false);
                var clock = Stopwatch.StartNew();
                while (reticle.currentMode != ReticleManager.ControlMode.MouseCursor && clock.ElapsedMilliseconds < 10000)
                {
                    EngineLoop.Tick();
                    Thread.Sleep(5);
                }
                EngineLoop.Tick();
                EngineLoop.Tick();

                Assert.Equal(ReticleManager.ControlMode.MouseCursor, reticle.currentMode);
                Assert.False(Constant.GetActivePlayIntro());
                Assert.False(Constant.GetAutoLoginStatus());
                Assert.True(kept == null);
                Assert.True(keptCamera == null);
            }
            finally
            {
                if (go != null) Object.DestroyImmediate(go);
            }
        }
    }
}
