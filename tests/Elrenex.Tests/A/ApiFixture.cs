using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Elrenex.Api.Id.Types;
using Elrenex.Backend;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Service.Notification;
using Elrenex.Service.Profile;
using Elrenex.Service.Worlds;
using Elrenex.Shared.Utils;
using UnityEngine;
using VContainer;

namespace Elrenex.Tests.A
{
    /// <summary>
    /// A fresh engine scene, the backend stand-in started in-process on a free port with a small data file, EnvExt
    /// pointed at it, and the program's API objects: ElrenexApi built by the factory
    /// RootLifeTimeScope registers, the service clients registered as ClientRootLifetimeScope does.
    /// </summary>
    public sealed class ApiFixture : IAsyncDisposable
    {
        public const string Data = @"{
  ""region"": ""Europe"", ""country"": ""Local"", ""unity_token"": ""server-token"",
  ""worlds"": [
    { ""world_id"": ""w-venue"", ""owner_id"": ""creator"", ""template_key"": ""venue-pack"", ""template_version"": ""3"", ""thumbnail"": ""t1.png"",
      ""status"": ""active"", ""publish_status"": ""published"",
      ""metadata"": { ""name"": ""Neon Venue"", ""stage_light_data"": { ""is_stage_world"": true, ""stage_template"": ""venue-lights"" } } },
    { ""world_id"": ""w-park"", ""owner_id"": ""creator"", ""template_key"": ""park-pack"", ""template_version"": ""1"", ""metadata"": { ""name"": ""Quiet Park"" } }
  ],
  ""avatars"": [
    { ""id"": ""av-1"", ""name"": ""Robot"", ""ownerId"": ""creator"", ""public"": true, ""featured"": true, ""createdAt"": ""2026-01-01T00:00:00Z"", ""updatedAt"": ""2026-01-02T00:00:00Z"",
      ""versions"": [ { ""id"": ""v1"", ""prefabUrl"": ""http://cdn/robot.glb"", ""thumbnailUrl"": ""http://cdn/robot.png"" } ] },
    { ""id"": ""av-2"", ""name"": ""Cat"", ""ownerId"": ""creator"", ""public"": true, ""createdAt"": ""2026-02-01T00:00:00Z"", ""updatedAt"": ""2026-02-02T00:00:00Z"",
      ""versions"": [ { ""id"": ""v1"", ""prefabUrl"": ""http://cdn/cat.glb"", ""thumbnailUrl"": ""http://cdn/cat.png"" } ] }
  ],
  ""resources"": [
    { ""id"": 7, ""key"": ""venue-pack"", ""version"": ""3"", ""fileName"": ""venue.zip"", ""mimeType"": ""application/zip"" },
    { ""key"": ""venue-lights"", ""version"": ""1"", ""fileName"": ""lights.json"" },
    { ""key"": ""park-pack"", ""version"": ""1"", ""fileName"": ""park.zip"" },
    { ""id"": 12, ""key"": ""song-1"", ""version"": ""1"", ""fileName"": ""song.mp3"" }
  ]
}";

        private readonly string _folder = Directory.CreateTempSubdirectory("elrenex-a-").FullName;

        public BackendServer Backend { get; }
        /// <summary>The folder the backend serves /files from (and its data file).</summary>
        public string Folder => _folder;
        public ElrenexApi Api { get; }
        public IObjectResolver Container { get; }

        /// <param name="register">More of ClientRootLifetimeScope's registrations a test needs.</param>
        public ApiFixture(Action<IContainerBuilder> register = null)
        {
            EngineLoop.Reset();
            var dataFile = Path.Combine(_folder, "data.json");
            File.WriteAllText(dataFile, Data);
            Backend = BackendServer.Start(0, dataFile, _folder);
            EnvExt.BackendUrl = Backend.BaseUrl;
            PlayerPrefs.DeleteAll();

            var builder = new ContainerBuilder();
            // As RootLifeTimeScope.Configure registers it.
            builder.Register<ElrenexApi>(container => new ElrenexApi(new Config
            {
                DebugEnabled = false,
                Env = Env.Dev,
                ApiKey = "api-key",
                SecretKey = "secret",
                ClientId = "client",
                AutoRefreshTokenProviderEnable = true,
                TokenStorageMode = TokenStorageMode.PlayerPrefs
            }), Lifetime.Singleton);
            // As ClientRootLifetimeScope.Configure registers them.
            builder.Register<WorldServiceClient>(Lifetime.Singleton);
            builder.Register<ProfileServiceClient>(Lifetime.Singleton);
            builder.Register<FriendServiceClient>(Lifetime.Singleton);
            builder.Register<NotificationServiceClient>(Lifetime.Singleton);
            register?.Invoke(builder);
            Container = builder.Build();
            Api = Container.Resolve<ElrenexApi>();
        }

        public T Resolve<T>() => Container.Resolve<T>();

        /// <summary>Signs in with an existing account (on a new device) and returns its user id.</summary>
        public async Task<string> SignInAsync(string email, string password = "password123")
        {
            Constant.SetDeviceId(Guid.NewGuid().ToString());
            var (token, error) = await Api.FetchTokenRequestAsync(email, password);
            if (token == null) throw new InvalidOperationException(error);
            return new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler().ReadJwtToken(token).Subject;
        }

        /// <summary>Signs up an account through the identity client and signs in with it (a new device each time).</summary>
        public async Task<string> SignUpAndSignInAsync(string email, string password = "password123")
        {
            await Api.IdPublicApiClient.CreateUser(new CreateUser { email = email, firstName = "Test", lastName = "User", gender = "OTHER", password = password });
            return await SignInAsync(email, password);
        }

        /// <summary>Signs up and in from another device (plain HTTP, not this client) and returns its token.</summary>
        public async Task<string> OtherDeviceSignInAsync(string email, string password = "password123")
        {
            using var client = new HttpClient();
            var signUp = "{\"operationName\":\"CreateUser\",\"variables\":{\"input\":{\"email\":\"" + email +
                         "\",\"firstName\":\"Other\",\"lastName\":\"Device\",\"password\":\"" + password + "\"}}}";
            await client.PostAsync(Backend.BaseUrl + "/public/id", new StringContent(signUp, Encoding.UTF8, "application/json"));
            var form = new FormUrlEncodedContent(new[]
            {
                new System.Collections.Generic.KeyValuePair<string, string>("grant_type", "password"),
                new System.Collections.Generic.KeyValuePair<string, string>("email", email),
                new System.Collections.Generic.KeyValuePair<string, string>("password", password)
            });
            var reply = await client.PostAsync(Backend.BaseUrl + "/sso/token", form);
            return (string)System.Text.Json.Nodes.JsonNode.Parse(await reply.Content.ReadAsStringAsync())["id_token"];
        }

        /// <summary>A request as another signed-in device would send it (for example to approve a device code).</summary>
        public async Task<string> PostAsUserAsync(string path, string token, string json)
        {
            using var client = new HttpClient();
            using var request = new HttpRequestMessage(HttpMethod.Post, Backend.BaseUrl + path) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
            request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + token);
            var response = await client.SendAsync(request);
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>Runs async test code as the program runs: on the engine's main thread (this one), where its awaits and
        /// the web requests' completions come back in frames; frames run until it is done.</summary>
        public static Task Run(Func<Task> body)
        {
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(UnitySynchronizationContext.Instance);
            try
            {
                var task = body();
                var end = DateTime.UtcNow.AddSeconds(30);
                while (!task.IsCompleted && DateTime.UtcNow < end)
                {
                    EngineLoop.Tick();
                    Thread.Sleep(1);
                }
                return task.IsCompleted ? task : throw new TimeoutException("the test body did not finish");
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        /// <summary>Waits frame by frame (inside Run) until the condition holds.</summary>
        public static async Task WaitUntil(Func<bool> condition, double seconds = 5)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) throw new TimeoutException("condition not met");
                await Task.Yield();
            }
        }

        public async ValueTask DisposeAsync()
        {
            EnvExt.BackendUrl = null;
            await Backend.DisposeAsync();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }
    }
}
