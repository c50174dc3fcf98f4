/*
 * The client's root VContainer scope. Configure registers every inspector-assigned scene component
 * as an existing instance, so injected classes can resolve the scene loader, runner, socket and
 * web-socket connectors, notifications, UI managers, settings and the render controllers. Five
 * service clients are registered with Register<T>(Lifetime.Singleton) instead. The container
 * constructs each of those itself and shares one instance of each within the scope. Awake also
 * stores the scope in a static Instance, so non-injected code can reach it. The fields and the
 * registrations correspond one to one, so a new component needs both a serialized field and a
 * matching RegisterComponent line.
 */
using Elrenex.Api.Id;
using Elrenex.Core;
using Elrenex.Core.Download;
using Elrenex.Core.GameState;
using Elrenex.Core.Networking.Checker;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Core.SceneLoader;
using Elrenex.Core.Settings;
using Elrenex.Features.Client.DJ;
using Elrenex.Features.Client.Notifications;
using Elrenex.Features.Client.Runner;
using Elrenex.Features.Client.StageLight;
using Elrenex.Service.Avatar;
using Elrenex.Service.Event;
using Elrenex.Service.Interaction;
using Elrenex.Service.Notification;
using Elrenex.Service.Profile;
using Elrenex.Service.Worlds;
using Elrenex.Shared.DataStorage;
using Elrenex.Shared.Manager;
using Elrenex.Shared.Media;
using Elrenex.Shared.Network;
using Elrenex.Shared.Network.Player;
using Elrenex.Shared.SocketIO;
using Elrenex.Shared.Utils;
using Elrenex.Shared.WebSocket;
using TORREBEX.UI.Features.MainMenu.Datas;
using TORREBEX.UI.Management;
using RENLELOR.Features.Avatar;
using RENLELOR.Features.MainMenu;
using UnityEngine;
using VContainer;
using VContainer.Unity;
using Elrenex.Features.Client.Managers;
using Elrenex.Features.CLIENT.Version;
using Elrenex._App.Core.Shared.USER_HOME.Scripts;
using Elrenex._App.Features.CLIENT.Render;
using TMPro;


namespace Elrenex.Shared.VContainer
{
    public class ClientRootLifetimeScope : LifetimeScope
    {
        /// <summary>
        /// Set in Awake and overwritten by any later-awakened scope; it stays null until some scope
        /// has awoken.
        /// </summary>
        public static ClientRootLifetimeScope Instance;

        /// <summary>
        /// Each serialized field is filled in the inspector and is registered exactly as assigned;
        /// Configure does no null checks.
        /// </summary>
        [SerializeField] private ClientDataStorage _clientDataStorage;
        [SerializeField] private ClientRunner _clientRunner;
        [SerializeField] private JoinWorldRequester _joinWorldRequester;
        [SerializeField] private ClientSceneLoader _clientSceneLoader;
        [SerializeField] private SocketIoConnector _socketIoConnector;
        [SerializeField] private WebSocketManager _webSocketManager;
        [SerializeField] private WebSocketDispatcher _webSocketDispatcher;
        [SerializeField] private NotificationScheduler _notificationScheduler;
        [SerializeField] private NotificationDataManager notificationDataManager;
        [SerializeField] private NetworkConnectivityChecker _networkConnectivityChecker;
        [SerializeField] private VersionChecker _versionChecker;
        [SerializeField] private UserHomeLoader _userHomeLoader;

        [SerializeField] private SoundsManager soundsManager;

        [Header("UI Singleton Register")]
        [SerializeField] ReticleManager _reticleManager;
        [SerializeField] ScreenManager _screenManager;
        [SerializeField] WindowManager _windowManager;
        [SerializeField] PanelManager _panelManager;
        [SerializeField] PopupManager _popupManager;
        [SerializeField] SheetManager _sheetManager;

        [SerializeField] MainMenuDataManager _mainMenuDataManager;
        [SerializeField] FriendSelectionHistory _friendSelectionHistory;
        [SerializeField] AvatarModelPreviewController _avatarModelPreviewController;

        [SerializeField] ProcessingManager processingManager;
        [SerializeField] GlobalSettingsManager _globalSettingsManager;
        [SerializeField] HapticManager _hapticManager;

        [Header("RENDER Controller")] 

        [SerializeField] private RenderSoundController _renderSoundController;
        [SerializeField] private RenderCameraController _renderCameraController;
        [SerializeField] private RenderLightController _renderLightController;
        [SerializeField] private RenderFogController _renderFogController;
        [SerializeField] private RenderSkyboxController _renderSkyboxController;
        [SerializeField] private RenderPostProcesscingController _renderPostProcessingController;
     
        protected override void Awake()
        {
            base.Awake();
            // Instance is assigned only after base.Awake returns, so anything that runs inside
            // base.Awake still sees the previous value.
            Instance = this;
        }

        /// <summary>
        /// Only adds registrations; no registered object is created or started here.
        /// </summary>
        protected override void Configure(IContainerBuilder builder)
        {
            builder.RegisterComponent(_clientSceneLoader);
            builder.RegisterComponent(_clientRunner);
            builder.RegisterComponent(_joinWorldRequester);
            builder.RegisterComponent(soundsManager);
            builder.RegisterComponent(_clientDataStorage);
            builder.RegisterComponent(_socketIoConnector);
            builder.RegisterComponent(_webSocketManager);
            builder.RegisterComponent(_webSocketDispatcher);
            builder.RegisterComponent(_notificationScheduler);
            builder.RegisterComponent(notificationDataManager);
            builder.RegisterComponent(_networkConnectivityChecker);
            builder.RegisterComponent(_versionChecker);
            builder.RegisterComponent(_userHomeLoader);
            // Unlike the components around them, these service clients are not scene objects; the
            // container builds them on first resolve and reuses that single instance.
            builder.Register<WorldServiceClient>(Lifetime.Singleton);
            builder.Register<ProfileServiceClient>(Lifetime.Singleton);
            builder.Register<FriendServiceClient>(Lifetime.Singleton);
            builder.Register<NotificationServiceClient>(Lifetime.Singleton);
            builder.Register<InteractionServiceClient>(Lifetime.Singleton);
            // The UI managers follow the same order as their fields, which makes it easy to check
            // that each field has a registration.
            builder.RegisterComponent(_reticleManager);
            builder.RegisterComponent(_screenManager);
            builder.RegisterComponent(_windowManager);
            builder.RegisterComponent(_panelManager);
            builder.RegisterComponent(_popupManager);
            builder.RegisterComponent(_sheetManager);
            builder.RegisterComponent(_mainMenuDataManager);
            builder.RegisterComponent(_friendSelectionHistory);
            builder.RegisterComponent(_avatarModelPreviewController);
            builder.RegisterComponent(processingManager);
            builder.RegisterComponent(_globalSettingsManager);
            builder.RegisterComponent(_hapticManager);

            #region RegisterController

            // Each of the six render controllers is registered as an existing instance, like the
            // other components.
            builder.RegisterComponent(_renderSoundController);
            builder.RegisterComponent(_renderCameraController);
            builder.RegisterComponent(_renderLightController);
            
            builder.RegisterComponent(_renderFogController);
            builder.RegisterComponent(_renderSkyboxController);
            builder.RegisterComponent(_renderPostProcessingController);

            #endregion
        }
    }
}
