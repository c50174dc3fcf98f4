/*
 * Defines the application-wide VContainer scope. Awake publishes the static Instance and marks it
 * as root before the base setup runs. Configure registers mostly singletons: a JSON-RPC client and
 * the API client, both built from the serialized network config; a global-pool object spawner; a
 * job manager; an addressable loader; and a download manager. The download manager takes the job
 * manager from the container and gets factories for file and addressable handlers. Scene
 * components assigned in the inspector are registered as instances, and a context-menu command
 * clears Unity's cache.
 */
using Elrenex.Shared.Config.Network;
using Cysharp.Threading.Tasks;
using Elrenex.Core.Addressable;
using Elrenex.Core.Download;
using Elrenex.Core.Download.Request;
using Elrenex.Core.Download.RequestHandler;
using Elrenex.Core.GameObjectManager;
using Elrenex.Core.GameState;
using Elrenex.Core.JobManager;
using Elrenex.Core.Json;
using Elrenex.Core.Networking.JsonRpc;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Features.Client.Managers;
using Elrenex.Managers;
using Elrenex.Service.Worlds;
using UnityEngine;
using Elrenex._App.Core._Shared.WORLD_PLAYLIST.Scripts;
using Elrenex.Shared.Datas;
using Elrenex.Features.Server.Sync;
using VContainer;
using VContainer.Unity;
using Config = Elrenex.Core.ElrenexApiSdk.Config;
using Object = UnityEngine.Object;

namespace Elrenex.Core.Ioc
{
    public class RootLifeTimeScope : LifetimeScope
    {
        public static RootLifeTimeScope Instance;
        [SerializeField] private ElrenexNetworkConfig _elrenexNetworkConfig;
        [SerializeField] private bool _isServer;
        [SerializeField] private ProcessingManagerForDownload processingManagerForDownload;
        [SerializeField] private ProcessingManagerForComponent _processingManagerForComponent;
        [SerializeField] private VrWorldApiHelper _vrWorldApiHelper;
        [SerializeField] private LayoutModelLoader _layoutLoader; 
        [SerializeField] private PlaylistDataStorage _playlistDataStorage;

        protected override void Awake()
        {
            Instance = this;
            // Both are set before base.Awake so they are already in place while the base
            // LifetimeScope setup runs.
            IsRoot = true;
            base.Awake();
        }

        protected override void Configure(IContainerBuilder builder)
        {
            // Register services
            builder.Register<JsonRpcClient>(container => {
                return new JsonRpcClient(_elrenexNetworkConfig.JsonRpcURL, 5001);
            }, Lifetime.Singleton);
            builder.RegisterComponent(_elrenexNetworkConfig);
            builder.RegisterComponent(_layoutLoader);
            // Every value comes from the network config except two: token auto-refresh is always
            // on, and tokens are stored in PlayerPrefs.
            builder.Register<ElrenexApi>(container => new ElrenexApi(new Config {
                //Debug
                DebugEnabled = _elrenexNetworkConfig.DebugEnabled,
                //Local or Product
                Env = _elrenexNetworkConfig.Env,
                //API key in savasdk
                ApiKey = _elrenexNetworkConfig.ApiHelperConfig.Default_Api_Key,
                SecretKey = _elrenexNetworkConfig.ApiHelperConfig.Default_Secret_Key,
                ClientId = _elrenexNetworkConfig.ApiHelperConfig.Default_Client_Id,
                AutoRefreshTokenProviderEnable = true,
                TokenStorageMode = TokenStorageMode.PlayerPrefs
            }), Lifetime.Singleton);

            builder.Register<GameObjectSpawner>(container => {
                // GLOBAL pool mode, and a limit of 10 concurrent spawn jobs on this shared
                // singleton.
                GameObjectSpawner spawner = new GameObjectSpawner(GameObjectSpawner.PoolMode.GLOBAL);
                spawner.SetMaxConcurrentJobs(10);
                return spawner;
            }, Lifetime.Singleton);
            
            builder.Register<StreamsProjectorManager>(Lifetime.Singleton);

            // Built with 10. The same singleton instance is handed to the DownloadManager below.
            builder.Register<IJobManager>(container => { return new JobManager.JobManager(10); }, Lifetime.Singleton);

            builder.Register<MultiProjectAddressableLoader>(container => new MultiProjectAddressableLoader(),
                Lifetime.Singleton);

            // Transient: each resolve of the file download client interface yields a new
            // HttpFileDownloadClient.
            builder.Register<IDownloadClient<FileDownloadRequest>, HttpFileDownloadClient>(Lifetime.Transient);

            builder.Register<IDownloadManager>(container => {
                DownloadManager downloadManager = new DownloadManager(container.Resolve<IJobManager>());
                # region RequestHandler
                
                // This factory builds its own HttpFileDownloadClient directly instead of resolving
                // the transient registration above.
                downloadManager.RegisterRequestHandlerFactory(() => new FileDownloadHandler(new HttpFileDownloadClient()));
                // The lambda captures the container, so the singleton addressable loader is
                // resolved whenever the factory is invoked.
                downloadManager.RegisterRequestHandlerFactory(() => new AddressableDownloadHandler(container.Resolve<MultiProjectAddressableLoader>()));
                
                #endregion

                return downloadManager;
            }, Lifetime.Singleton);
            builder.RegisterComponent(processingManagerForDownload);
            builder.RegisterComponent(_processingManagerForComponent);
            builder.RegisterComponent(_vrWorldApiHelper);
            // This container gets its own RoomLayoutData. The server root scope registers a
            // separate one.
            builder.Register<RoomLayoutData>(c => new RoomLayoutData(), Lifetime.Singleton);
            builder.RegisterComponent(_playlistDataStorage);
        }

        [ContextMenu("Caching clear ")]
        public void Clear()
        {
            // Unity's Caching.ClearCache empties the cached AssetBundle data for this player.
            Caching.ClearCache();
        }
    }
}
