using System;
using System.Linq;
using System.Reflection;
using Fusion;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using VContainer.Unity;
using Object = UnityEngine.Object;

namespace Elrenex.Host
{
    /// <summary>
    /// The dedicated server's scene: the root scope (server), the server root scope, the in-game scope, and the
    /// ServerRunner with its NetworkRunner and NetworkEvents, ServerSpawner and ServerSceneLoader, and the prefabs the
    /// runner and the spawner spawn. The rest of the command line (-session, -region, -port, -publicIP, -projectLink,
    /// -userHome) is read by the project's own DedicatedServerConfig.
    /// </summary>
    public static class ServerScene
    {
        /// <summary>The runner's prefabs: field → the components the prefab carries (space-separated; the room's
        /// users are tracked on the room config object, which nothing else spawns).</summary>
        static readonly (string field, string type)[] RunnerPrefabs =
        {
            ("_layoutModelLoaderPrefab", "LayoutLoaderSync"), ("_roomConfigsPrefab", "RoomSettingsController UsersRoomManager"),
        };

        /// <summary>Prefabs that other prefabs and scene objects name by field (made first): the player's visual body,
        /// which NetworkPlayerController spawns, and the emoji EmojiSpawner spawns over a player.</summary>
        static readonly (string field, string type)[] NamedPrefabs =
        {
            // The visual: PlayerVisualize with its VRIK and Animator, height calibration, rig sync, hand IK targets with
            // their physics (the hand's controller, hotspot collector and hand tool beside it) and synced hands, and name tag.
            ("_visualPrefab", "NetworkTransform PlayerVisualize VRIK Animator HeightCalibrator NetworkHeightCalibrator NetworkRig;"
                + " Left: NetworkHandIK Rigidbody NetworkRigidbody3D BodyProperties XRObject NetworkHandController HotspotCollector HandTool NetworkHand;"
                + " Right: NetworkHandIK Rigidbody NetworkRigidbody3D BodyProperties XRObject NetworkHandController HotspotCollector HandTool NetworkHand; NameTag: PlayerNameTagController"),
            ("emojiPrefabs", "EmojiSyncController"),
        };

        /// <summary>The ids of the emojis the emoji prefab holds (each an object with an Animator that plays "Show").</summary>
        internal static readonly string[] EmojiIds = { "smile", "heart", "clap", "laugh" };

        /// <summary>The player's rig: its KCC with a collider and environment processor, the input bootstrapper with its
        /// VR and desktop inputs, fall reset, area of interest, world-command receiver and sound.</summary>
        const string PlayerRig = "NetworkPlayerController KCC EnvironmentProcessor PlayerInputBootstrapper VRPlayerInput DesktopPlayerInput"
            + " PlayerFallReset PlayerInterestController PlayerCommandTriggerReceiver NetPlayerSoundController; Collider: CapsuleCollider";

        /// <summary>The bot's rig: BOTCommander steering its KCC (which steps itself: no NetworkPlayerController overrides its
        /// input) at its environment processor's speed, and PlayerVisualLoader, which loads the default avatar and hands its
        /// Animator to the animation controller.</summary>
        const string BotRig = "BOTCommander KCC EnvironmentProcessor PlayerVisualLoader NetPlayerAnimController";

        /// <summary>The spawner's prefabs: field → the components the prefab carries (space-separated; "part: ..." a child's).</summary>
        static readonly (string field, string type)[] SpawnerPrefabs =
        {
            ("_networkPlayerPrefab", PlayerRig), ("_botPrefab", BotRig),
            ("_playerDefinerPrefab", "PlayerDefiner"), ("djController", "DJController"), ("emojiController", "EmojiController"),
            ("roomObjectPrefab", "ParentSyncObjectController"), ("roomObjectGrabbablePrefab", "Rigidbody NetworkRigidbody3D ParentSyncGrabbableObjectController"),
            // A child component's object: its event controller and controller beside its network sync, which read them.
            ("transformComponentPrefab", "TransformComponentEventController TransformComponentController TransformObjectNetworkSync"),
            ("vfxComponentPrefab", "VfxComponentEventController VfxComponentController VfxComponentNetworkSync"),
            ("animationComponentPrefab", "AnimationComponentEventController AnimationComponentController AnimationComponentNetworkSync"),
            ("lightComponentPrefab", "LightComponentEventController LightComponentController LightComponentNetworkSync"),
            ("moveComponentPrefab", "MovementComponentEventController MovementComponentController MovementComponentNetworkSync"),
            ("collisionComponentPrefab", "CollisionComponentEventController CollisionComponentController CollisionComponentNetworkSync"),
            ("cameraFilterComponentPrefab", "CameraFilterComponentEventController CameraFilterComponentController CameraFilterComponentNetworkSync"),
            ("meshEffectComponentPrefab", "MeshEffectComponentEventController MeshEffectComponentController MeshEffectComponentNetworkSync"),
            ("soundComponentPrefab", "SoundComponentEventController SoundComponentController SoundComponentNetworkSync"),
            ("cameraPrefab", "CameraComponentEventController CameraComponentController CameraComponentNetworkSync"),
            ("streamObjectPrefab", "StreamComponentEventController StreamComponentController WebRTCPlayerController StreamComponentNetworkSync"),
            ("rotatePrefab", "RotateComponentEventController RotateComponentController RotateComponentNetworkSync"),
            ("triggerEvent", "TriggerEventComponentEventController TriggerEventComponentController TriggerEventComponentNetworkSync"),
            ("grababbleComponentPrefab", "GrabbableComponentEventController GrabbableComponentController GrabbableComponentSyncNetwork"),
            ("portalComponentPrefab", "PortalSyncObjectNetwork"), ("terrainComponentPrefab", "WorldTemplateSyncObjectNetwork"),
            ("spawnPointComponentPrefab", "SpawnPointComponentSyncNetwork"), ("_networkAudioSource", "NetworkAudioManager"),
            ("environmentPrefab", "EnvironmentObjectController"),
            ("streamPrefab", "StreamController"), ("videoPrefab", "VideoController"),
        };

        /// <summary>The components InGameLifeTimeScope registers from its hierarchy, and the venue's manager beside them.</summary>
        internal static readonly string[] InGameManagers =
        {
            "Elrenex.Features.Server.Sync.InGamePresenter", "Elrenex.Features.Sync.Event.GameEventManager",
            "Elrenex.Features.Server.Sync.PlayerRemoteController", "Elrenex.Shared.Manager.InGameDataManager",
            "Elrenex.Shared.Media.MediaResourcesManager", "Elrenex.Shared.Media.DJGroupsManager",
            "Elrenex.Features.Client.Managers.SpectrumManager", "Elrenex.Features.Server.Sync.Environment.EnvironmentEventManager",
            "Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments.EnvironmentManager",
        };

        public static SceneBuilder Build(HostSettings settings)
        {
            var scene = new SceneBuilder();
            // The server has no UI: the world lookup's screen manager is left unset.
            scene.DoNotFollow(SceneBuilder.Find("Elrenex.Service.Worlds.VrWorldApiHelper"));
            ClientScene.PlaylistStorage(scene);
            var root = scene.Add("Elrenex.Core.Ioc.RootLifeTimeScope");
            if (root != null) NetworkConfig.Apply(root, settings, isServer: true);
            scene.Add("Elrenex.Core.Ioc.ServerRootLifetimeScope");
            // The in-game scope finds its managers in its own hierarchy (RegisterComponentInHierarchy).
            var inGame = SceneBuilder.Find("Elrenex.Shared.VContainer.InGameLifeTimeScope");
            scene.DoNotFollow(inGame);
            var inGameScope = scene.Add(inGame);
            if (inGameScope != null)
            {
                foreach (var name in InGameManagers)
                    scene.AddChild(SceneBuilder.Find(name), inGameScope.gameObject);
                // The spectrum's audio source is handed in by the music player (SetAudioSource), not set in the scene.
                var spectrum = inGameScope.GetComponentInChildren(SceneBuilder.Find(InGameManagers[6]), true);
                if (spectrum != null) SceneBuilder.Set(spectrum, "_audioSource", null);
                SceneBuilder.Set(inGameScope, "InGamePresenter", inGameScope.GetComponentInChildren(SceneBuilder.Find(InGameManagers[0]), true));
                scene.Fill(inGameScope, 0);
            }

            foreach (var (field, spec) in NamedPrefabs)
            {
                var prefab = scene.Prefab(field, Parts(spec));
                if (field == "emojiPrefabs") Emojis(prefab);
                else HandSettings(prefab);
            }

            // The runner's object holds the NetworkRunner and NetworkEvents, as Fusion's runner object does.
            var runner = WithPrefabs(scene, "Elrenex.Features.Server.Fusion.Runner.ServerRunner", RunnerPrefabs);
            if (runner == null) return scene;
            var events = runner.gameObject.AddComponent<NetworkEvents>();
            SceneBuilder.Set(runner, "_runner", runner.gameObject.AddComponent<NetworkRunner>());
            SceneBuilder.Set(runner, "_networkEvents", events);
            // The stream object's media player prefab, which it copies beside the visual: the player and the ApplyToMesh
            // the copy is read for.
            scene.Asset("MediaPlayer", ByName("MediaPlayer"), ByName("ApplyToMesh"));
            var spawner = WithPrefabs(scene, "Elrenex.Features.Server.Fusion.Spawner.ServerSpawner", SpawnerPrefabs);
            if (spawner != null)
            {
                SceneBuilder.Set(spawner, "_networkEvents", events);
                scene.Fill(spawner, 0);
                NetworkObject Prefab(string field) => (NetworkObject)spawner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(spawner);
                // The environment's volume profile holds the Bloom its night setting turns up and down.
                var environment = Prefab("environmentPrefab");
                var volume = environment.GetComponentInChildren<Volume>(true);
                if (volume != null)
                {
                    volume.sharedProfile = ScriptableObject.CreateInstance<VolumeProfile>();
                    volume.sharedProfile.Add<Bloom>();
                }
                // The stream object's video material, which it puts on the visual's renderers.
                var stream = Prefab("streamObjectPrefab").GetComponent(ByName("StreamComponentController"));
                if (stream != null) SceneBuilder.Set(stream, "_currentMatStreamVideo", new Material((Shader)null) { name = "StreamVideo" });
                // The bot's animator is the loaded avatar's, set when it loads.
                var botAnim = Prefab("_botPrefab").GetComponent(ByName("NetPlayerAnimController"));
                if (botAnim != null) SceneBuilder.Set(botAnim, "_playerAnim", null);
                // The media managers are network objects of the in-game scene that spawn their videos and streams
                // through the spawner.
                foreach (var name in new[] { "Elrenex.Shared.Media.VideosManager", "Elrenex.Shared.Media.StreamsManager" })
                    if (inGameScope != null && scene.AddChild(SceneBuilder.Find(name), inGameScope.gameObject) is Component media)
                        media.gameObject.AddComponent<NetworkObject>();
                // No class syncs a light beam (clients draw beams from the stage light data): that prefab is unassigned.
                SceneBuilder.Set(spawner, "lightBeamComponentPrefab", null);
            }
            scene.Fill(runner, 0);
            // ServerRunner has [Inject] fields but is not [Injectable]: the scene lists it for the root scope to inject.
            if (root is LifetimeScope scope) scope.autoInjectGameObjects.Add(runner.gameObject);
            // Scenes are not written, so the IN_GAME scene the runner loads is empty: what the server's scenes hold
            // is built here once and kept across that load.
            foreach (var r in scene.Roots) Object.DontDestroyOnLoad(r);
            return scene;
        }

        static Component WithPrefabs(SceneBuilder scene, string fullName, (string field, string type)[] prefabs)
        {
            var type = SceneBuilder.Find(fullName);
            if (type == null) return null;
            scene.DoNotFollow(type);
            var c = scene.Add(type);
            foreach (var (field, name) in prefabs)
                SceneBuilder.Set(c, field, scene.Prefab(field, Parts(name)));
            return c;
        }

        /// <summary>"A B; part: C D" → the root's components A, B and the child "part"'s C, D.</summary>
        static (string, Type[])[] Parts(string spec) => spec.Split(';').Select(p => p.Split(':')).Select(p =>
            (p.Length == 1 ? "" : p[0].Trim(), p[^1].Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(ByName).ToArray())).ToArray();

        /// <summary>A physics hand's body settings hold one entry (the defaults), which its forces read; its controller
        /// reads the input of the hand its part is named after.</summary>
        static void HandSettings(NetworkObject prefab)
        {
            var hand = ByName("NetworkHandController");
            foreach (var c in hand == null ? Array.Empty<Component>() : prefab.GetComponentsInChildren(hand, true))
                SceneBuilder.Set(c, "ControllerType", Enum.Parse(hand.GetField("ControllerType").FieldType, c.name + "Hand"));
            var type = ByName("BodyProperties");
            foreach (var body in type == null ? Array.Empty<Component>() : prefab.GetComponentsInChildren(type, true))
            {
                var settings = type.GetField("Settings", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(body);
                var entries = settings.GetType().GetField("Settings", BindingFlags.Instance | BindingFlags.NonPublic);
                var entry = Array.CreateInstance(entries.FieldType.GetElementType(), 1);
                entry.SetValue(Activator.CreateInstance(entries.FieldType.GetElementType()), 0);
                entries.SetValue(settings, entry);
            }
        }

        /// <summary>The emoji prefab's list: per id an object whose Animator child plays "Show" (art stays blank).</summary>
        static void Emojis(NetworkObject prefab)
        {
            var controller = prefab.GetComponent(ByName("EmojiSyncController"));
            if (controller == null) return;
            var list = (System.Collections.IList)controller.GetType().GetField("_listEmojiPrefabs", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller);
            var dataType = list.GetType().GetGenericArguments()[0];
            foreach (var id in EmojiIds)
            {
                var emoji = new GameObject(id);
                emoji.transform.SetParent(controller.transform.parent, false);
                new GameObject("Visual").AddComponent<Animator>().transform.SetParent(emoji.transform, false);
                var data = Activator.CreateInstance(dataType);
                dataType.GetField("id").SetValue(data, id);
                dataType.GetField("emojiPrefab").SetValue(data, emoji);
                list.Add(data);
            }
        }

        static Type ByName(string name)
        {
            // The project's own types first, then the engine's and the network library's (the stand-ins).
            var types = new[] { SceneBuilder.Game, typeof(NetworkObject).Assembly }.SelectMany(a =>
            {
                try { return a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
            });
            var t = types.FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t));
            if (t == null) Console.WriteLine($"[host] left out (not in the build yet): {name}");
            return t;
        }
    }
}
