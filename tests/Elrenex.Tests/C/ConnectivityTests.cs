using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using Elrenex.Core.Networking.Checker;
using Elrenex.Host;
using Elrenex.Tests.D;
using UnityEngine;
using Xunit;

namespace Elrenex.Tests.C
{
    public sealed class ConnectivityTests
    {
        private static void RunUntil(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done() && clock.Elapsed < TimeSpan.FromSeconds(15))
            {
                EngineLoop.Tick(0.02f);
                Thread.Sleep(5);
            }
            Assert.True(done());
        }

        // J64: the probe loop reports a lost connection (an error answer counts as unreachable) with the first
        // escalation, and the reconnection once the endpoint answers again.
        [Fact]
        public void ProbeReportsLostAndReconnected()
        {
            using var server = new LocalFileServer();
            var healthUrl = server.Add("health", Encoding.UTF8.GetBytes("ok"));
            var go = new GameObject("connectivity");
            go.SetActive(false);
            var checker = go.AddComponent<NetworkConnectivityChecker>();
            SceneBuilder.Set(checker, "autoStart", false);
            SceneBuilder.Set(checker, "checkIntervalConnected", 0f);
            SceneBuilder.Set(checker, "checkIntervalDisconnected", 0f);
            checker.ProbeUrl = server.BaseUrl + "missing";

            var events = new List<string>();
            Action lost = () => events.Add("lost");
            Action back = () => events.Add("back");
            Action<NetworkConnectivityChecker.EscalationState> escalated = s => events.Add(s.ToString());
            NetworkConnectivityChecker.OnConnectionLost += lost;
            NetworkConnectivityChecker.OnReconnected += back;
            NetworkConnectivityChecker.OnEscalateState += escalated;
            try
            {
                go.SetActive(true);
                checker.StartChecking();
                RunUntil(() => !checker.IsConnected);
                Assert.Equal(new[] { "lost", "Lost_0s" }, events);

                checker.ProbeUrl = healthUrl;
                RunUntil(() => checker.IsConnected);
                Assert.Equal("back", events[events.Count - 1]);
            }
            finally
            {
                NetworkConnectivityChecker.OnConnectionLost -= lost;
                NetworkConnectivityChecker.OnReconnected -= back;
                NetworkConnectivityChecker.OnEscalateState -= escalated;
                UnityEngine.Object.DestroyImmediate(go);
            }
        }
    }
}
