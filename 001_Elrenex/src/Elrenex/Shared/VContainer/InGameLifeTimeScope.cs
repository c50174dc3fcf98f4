using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Elrenex.Api.Id;
using Elrenex.Core;
using Elrenex.Core.Download;
using Elrenex.Core.Dungeon;
using Elrenex.Core.Events;
using Elrenex.Core.Fusion.Client;
using Elrenex.Core.Fusion.Data;
using Elrenex.Core.Fusion.Info;
using Elrenex.Core.Fusion.Player.Info;
using Elrenex.Core.Fusion.Player.State;
using Elrenex.Core.Fusion.Sync.Data;
using Elrenex.Core.GameState;
using Elrenex.Core.Installation;
using Elrenex.Core.Log;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Core.SceneLoader;
using Elrenex.Core.Settings;
using Elrenex.Features.Client.DJ;
using Elrenex.Features.Client.Interaction;
using Elrenex.Features.Client.MyAvatar;
using Elrenex.Features.Client.Runner;
using Elrenex.Features.Client.Settings;
using Elrenex.Features.Client.StageLight;
using Elrenex.Features.Client.StageLight.Network;
using Elrenex.Features.Server;
using Elrenex.Features.Server.DJ;
using Elrenex.Features.Server.Fusion.Spawner;
using Elrenex.Features.Server.GuestBook;
using Elrenex.Features.Server.Light;
using Elrenex.Features.Server.MyAvatar.Reality;
using Elrenex.Features.Server.MyAvatar.VR;
using Elrenex.Features.Server.Sync;
using Elrenex.Features.Server.Sync.ChildComponent;
using Elrenex.Features.Sync.Event;
using Elrenex.Features.Sync.Interaction;
using Elrenex.Features.VIEWER;
using Elrenex.Service.Code.Participants;
using Elrenex.Shared.DataStorage;
using Elrenex.Shared.EventManager;
using Elrenex.Shared.Manager;
using Elrenex.Shared.Media;
using Elrenex.Shared.Network;
using Elrenex.Shared.Network.Player;
using Elrenex.Shared.Network.Player.Sound;
using Elrenex.Shared.UnityMainThread;
using Elrenex.Shared.Utils;
using TORREBEX.UI.Control;
using TORREBEX.UI.Management;
using UnityEngine;
using VContainer;
using VContainer.Unity;
using PlayerRig = Elrenex.Core.Fusion.Info.PlayerRig;
using PlayerSound = Elrenex.Core.Fusion.Client.PlayerSound;

namespace Elrenex.Shared.VContainer
{
    /// <summary>
    /// Scope for one in-game session; it resolves its components from the scene hierarchy instead
    /// of from inspector fields.
    /// </summary>
    public class InGameLifeTimeScope : LifetimeScope
    {
        /// <summary>
        /// Overwritten by each new in-game scope when it wakes; media classes reach managers
        /// through this static, so they need this scope to have woken first.
        /// </summary>
        public static InGameLifeTimeScope Instance;
        /// <summary>
        /// Read directly by other classes through Instance, on top of being registered in
        /// Configure.
        /// </summary>
        [SerializeField] public InGamePresenter InGamePresenter;

        protected override void Awake()
        {
            base.Awake();
            Instance = this;
        }

        /// <summary>
        /// RegisterComponentInHierarchy finds each type under this scope's hierarchy, so each of
        /// these must exist there exactly once for the lookup to succeed.
        /// </summary>
        protected override void Configure(IContainerBuilder builder)
        {
            builder.RegisterComponentInHierarchy<InGamePresenter>();
            builder.RegisterComponentInHierarchy<GameEventManager>();
            builder.RegisterComponentInHierarchy<PlayerRemoteController>();
        }
    }
}
