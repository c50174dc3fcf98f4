using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using Elrenex._App.Shared.Datas.ProfileAPI;
using Elrenex.Api.Id.Types;
using Elrenex.Backend;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Core.Ioc;
using Elrenex.Host;
using Elrenex.Service.Profile;
using Elrenex.Shared.DataStorage;
using Elrenex.Shared.Utils;
using Elrenex.Shared.VContainer;
using RENLELOR.Features.Login;
using RENLELOR.Features.MainMenu;
using RENLELOR.Features.Screens;
using TORREBEX.UI;
using TORREBEX.UI.Features;
using TORREBEX.UI.Management;
using VContainer;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Elrenex.Tests.U
{
    /// <summary>
    /// The client as the host starts it (ClientScene: scopes, UIController, intro, the UI prefabs) against the backend
    /// stand-in, played on a thread of its own that is the engine's main thread: awaits in the program continue in
    /// its frames. A test body runs on that thread between frames; Until runs frames until its condition holds.
    /// </summary>
    public sealed class UiFixture
    {
        public const string Data = @"{
  ""region"": ""Europe"", ""country"": ""Local"",
  ""version"": { ""minVersion"": ""0.1.0"", ""maintenanceMode"": false },
  ""worlds"": [
    { ""world_id"": ""w-venue"", ""owner_id"": ""creator"", ""template_key"": ""venue-pack"", ""template_version"": ""3"",
      ""status"": ""active"", ""publish_status"": ""published"", ""metadata"": { ""name"": ""Neon Venue"" } }
  ],
  ""avatars"": [
    { ""id"": ""av-1"", ""name"": ""Robot"", ""ownerId"": ""creator"", ""public"": true, ""featured"": true,
      ""versions"": [ { ""id"": ""v1"", ""prefabUrl"": ""http://127.0.0.1:1/robot.glb"", ""thumbnailUrl"": ""http://127.0.0.1:1/robot.png"" } ] }
  ]
}";

        /// <summary>As on Unity's main thread, an await in the program continues in a later frame on this thread.</summary>
        sealed class FrameContext : SynchronizationContext
        {
            readonly System.Collections.Concurrent.ConcurrentQueue<(SendOrPostCallback, object)> _queue = new();
            public override void Post(SendOrPostCallback d, object state) => _queue.Enqueue((d, state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;

            public void Drain()
            {
                // As in Unity, an exception thrown by a continuation (an async void method) is logged
                // and the frame goes on.
                for (int n = _queue.Count; n > 0 && _queue.TryDequeue(out var item); n--)
                {
                    try { item.Item1(item.Item2); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }

        readonly FrameContext _context = new FrameContext();

        public BackendServer Backend { get; private set; }
        public SceneBuilder Scene { get; private set; }
        public string Folder { get; } = Directory.CreateTempSubdirectory("elrenex-u-").FullName;

        /// <summary>Runs the body on a fresh client scene; rethrows what the body or a frame threw.</summary>
        public static void Play(Action<UiFixture> body, Action<UiFixture> beforeStart = null)
        {
            Exception failure = null;
            var thread = new Thread(() =>
            {
                var fixture = new UiFixture();
                try
                {
                    SynchronizationContext.SetSynchronizationContext(fixture._context);
                    fixture.Start(beforeStart);
                    body(fixture);
                }
                catch (Exception e)
                {
                    failure = e;
                }
                finally
                {
                    fixture.Stop();
                    SynchronizationContext.SetSynchronizationContext(null);
                }
            }, 16 * 1024 * 1024);
            thread.Start();
            if (!thread.Join(TimeSpan.FromSeconds(90))) throw new TimeoutException("the client did not finish");
            if (failure != null) throw new Exception(failure.Message, failure);
        }

        void Start(Action<UiFixture> beforeStart)
        {
            EngineLoop.Reset();
            PlayerPrefs.DeleteAll();
            var dataFile = Path.Combine(Folder, "data.json");
            File.WriteAllText(dataFile, Data);
            Backend = BackendServer.Start(0, dataFile, Folder);
            EnvExt.BackendUrl = Backend.BaseUrl;
            Scene = ClientScene.Build(new HostSettings { Backend = Backend.BaseUrl, DefaultWorld = "w-venue" });
            beforeStart?.Invoke(this);
            Scene.Activate();
        }

        void Stop()
        {
            EngineLoop.Reset();
            Backend?.DisposeAsync().AsTask().Wait(TimeSpan.FromSeconds(5));
        }

        /// <summary>Runs frames (a 60th of a second each, in real time) until the condition holds.</summary>
        public void Until(Func<bool> condition, double seconds = 20, string what = null)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) throw new TimeoutException("not reached: " + (what ?? "condition"));
                Frames(1);
            }
        }

        /// <summary>Runs frames until the program's task is done and returns its result.</summary>
        public T Await<T>(System.Threading.Tasks.Task<T> task, double seconds = 20)
        {
            Until(() => task.IsCompleted, seconds, "task");
            return task.GetAwaiter().GetResult();
        }

        public void Await(System.Threading.Tasks.Task task, double seconds = 20)
        {
            Until(() => task.IsCompleted, seconds, "task");
            task.GetAwaiter().GetResult();
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.Tick(1f / 60f);
                _context.Drain();
                Thread.Sleep(2);
            }
        }

        /// <summary>The main menu's centre window, shown over an alert screen, that panels and popups open in.</summary>
        public CenterWindow ShowCenterWindow() =>
            Await(Shown<WindowManager>().Show<CenterWindow>(false, new WindowConfig(), Await(Shown<ScreenManager>().Show<AlertDialogScreen>())));

        /// <summary>Opens the login screen and returns its panel once shown.</summary>
        public UILoginPanelController ShowLogin()
        {
            Frames(2);
            Await(Shown<UIController>().ShowLoginWithFade());
            Until(() => Shown<UILoginPanelController>() != null, 10, "login panel");
            Frames(2);
            return Shown<UILoginPanelController>();
        }

        /// <summary>The active object of this type in the scene (the managers' instances, not the prefabs).</summary>
        public static T Shown<T>() where T : Component =>
            Object.FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault(c => c.gameObject.activeInHierarchy);

        /// <summary>
        /// Signs up and in through the client's API and creates the profile, as the login and create-profile screens
        /// leave the client: the profile is in ClientDataStorage. Returns the user id.
        /// </summary>
        public string SignIn(string email, string nickName)
        {
            var api = RootLifeTimeScope.Instance.Container.Resolve<ElrenexApi>();
            Await(api.IdPublicApiClient.CreateUser(new CreateUser { email = email, firstName = nickName, lastName = "Test", gender = "OTHER", password = "password123" }));
            var (token, error) = Await(api.FetchTokenRequestAsync(email, "password123"));
            if (token == null) throw new InvalidOperationException(error);
            var scope = ClientRootLifetimeScope.Instance.Container;
            var root = Await(scope.Resolve<ProfileServiceClient>().CreateNewProfileAsync(
                new ProfileDataBase { NickName = nickName, Gender = "OTHER", Nation = "Local", Birthday = "2000-01-01" }));
            scope.Resolve<ClientDataStorage>().SetProfile(root.Data);
            return root.Data.UserId;
        }

        /// <summary>Another user on another device (plain HTTP): signed up, signed in, with a profile. Returns id and token.</summary>
        public (string id, string token) OtherUser(string email, string nickName)
        {
            Post("/public/id", null, "{\"operationName\":\"CreateUser\",\"variables\":{\"input\":{\"email\":\"" + email +
                                     "\",\"firstName\":\"" + nickName + "\",\"lastName\":\"Test\",\"password\":\"password123\"}}}");
            using var client = new HttpClient();
            var form = new FormUrlEncodedContent(new[]
            {
                new System.Collections.Generic.KeyValuePair<string, string>("grant_type", "password"),
                new System.Collections.Generic.KeyValuePair<string, string>("email", email),
                new System.Collections.Generic.KeyValuePair<string, string>("password", "password123")
            });
            var reply = client.PostAsync(Backend.BaseUrl + "/sso/token", form).Result.Content.ReadAsStringAsync().Result;
            var token = (string)JsonNode.Parse(reply)["id_token"];
            var profile = JsonNode.Parse(Post("/profile-api/profile", token, "{\"nick_name\":\"" + nickName + "\",\"gender\":\"OTHER\",\"nation\":\"Local\",\"birthday\":\"2000-01-01\"}"));
            return ((string)(profile["data"] ?? profile)["user_id"], token);
        }

        /// <summary>A request from another device, with its bearer token.</summary>
        public string Post(string path, string token, string json)
        {
            using var client = new HttpClient();
            using var request = new HttpRequestMessage(HttpMethod.Post, Backend.BaseUrl + path) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
            if (token != null) request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + token);
            return client.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
        }

        public static T Field<T>(object target, string name)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic |
                                         System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly);
                if (f != null) return (T)f.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }
    }
}
