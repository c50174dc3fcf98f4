/*
 * The in-game child scope. It registers eight components that VContainer finds in the scene
 * hierarchy, including the presenter, player, data, media, DJ-group, spectrum and event managers.
 * It also exposes itself and its inspector-assigned InGamePresenter through a static Instance. The
 * media classes use that path, InGameLifeTimeScope.Instance.InGamePresenter.GetManager<T>(),
 * instead of field injection.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Elrenex.Api.Id;
using Elrenex.Core;
using Elrenex.Core.Download;
using Elrenex.Core.Fusion.Player.Info;
using Elrenex.Core.Fusion.Sync.Data;
using Elrenex.Core.GameState;
using Elrenex.Core.Log;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Core.SceneLoader;
using Elrenex.Core.Settings;
using Elrenex.Features.Client.DJ;
using Elrenex.Features.Client.Managers;
using Elrenex.Features.Client.Runner;
using Elrenex.Features.Client.StageLight;
using Elrenex.Features.Server;
using Elrenex.Features.Server.Fusion.Spawner;
using Elrenex.Features.Server.Sync;
using Elrenex.Features.Server.Sync.ChildComponent;
using Elrenex.Features.Server.Sync.Environment;
using Elrenex.Features.Sync.Event;
using Elrenex.Shared.DataStorage;
using Elrenex.Shared.Manager;
using Elrenex.Shared.Media;
using Elrenex.Shared.Network;
using Elrenex.Shared.Network.Player;
using Elrenex.Shared.Network.Player.Sound;
using Elrenex.Shared.Utils;
using TORREBEX.UI.Management;
using UnityEngine;
using VContainer;
using VContainer.Unity;

namespace Elrenex.Shared.VContainer
{
    public class InGameLifeTimeScope : LifetimeScope
    {
        /// <summary>
        /// Overwritten on every Awake, so the scope that woke most recently is the one reached.
        /// </summary>
        public static InGameLifeTimeScope Instance;
        /// <summary>
        /// Assigned in the inspector; callers dereference it through Instance without null checks.
        /// </summary>
        [SerializeField] public InGamePresenter InGamePresenter;

        protected override void Awake()
        {
            base.Awake();
            Instance = this;
        }

        protected override void Configure(IContainerBuilder builder)
        {
            // Each RegisterComponentInHierarchy registers an existing component found in the
            // scene, rather than one created by the container.
            builder.RegisterComponentInHierarchy<InGamePresenter>();
            builder.RegisterComponentInHierarchy<GameEventManager>();
            builder.RegisterComponentInHierarchy<PlayerRemoteController>();
            builder.RegisterComponentInHierarchy<InGameDataManager>();
            builder.RegisterComponentInHierarchy<MediaResourcesManager>();
            builder.RegisterComponentInHierarchy<DJGroupsManager>();
            builder.RegisterComponentInHierarchy<SpectrumManager>();
            builder.RegisterComponentInHierarchy<EnvironmentEventManager>();
        }
    }
}
