using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Fusion.XR.Shared.Locomotion;
using Object = UnityEngine.Object;

namespace Elrenex.Host
{
    /// <summary>
    /// The client's in-game scene (IN_GAME, loaded when a world's session is joined): the in-game scope with the
    /// managers it registers from its hierarchy and the venue's EnvironmentManager, the local objects' manager with
    /// its prefab, the input shortcuts with the room-select popup prefab, the lobby runner, the music UI, and the rig:
    /// the XR origin with its camera (MainCamera, with the fader), pose manager, headset detector, desktop grab, mirror viewer and the
    /// radial menu, the XR input with its head and hands, and the local player with its movement, inputs and visual.
    /// The kept client scene's objects are not in it: a reference to one stays unset (the code injects or finds them).
    /// </summary>
    public static class ClientInGameScene
    {
        /// <summary>The radial menu's pages: the button ids and keys its handlers answer (JoystickMenuType → buttons).</summary>
        static readonly (string page, string keys)[] RadialPages =
        {
            ("HOME", "emojis tools options expressions"), ("TOOLS", "camera back search"),
            ("OPTIONS", "osc face_mirror mirror close back direct_chat name_plates avatar mic_off"),
            ("EMOJIS", string.Join(" ", ServerScene.EmojiIds) + " back"), ("EXPRESSIONS", "expression_1 expression_2 expression_3 expression_4 back"),
        };

        public static SceneBuilder Build()
        {
            var scene = new SceneBuilder();
            foreach (var kept in Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None))
                if (kept.GetType().Assembly == SceneBuilder.Game) scene.Elsewhere(kept.GetType());

            // The in-game scope finds its managers in its own hierarchy (RegisterComponentInHierarchy); it wakes first.
            var inGame = SceneBuilder.Find("Elrenex.Shared.VContainer.InGameLifeTimeScope");
            scene.DoNotFollow(inGame);
            var inGameScope = scene.Add(inGame);
            if (inGameScope != null)
            {
                foreach (var name in ServerScene.InGameManagers)
                    scene.AddChild(SceneBuilder.Find(name), inGameScope.gameObject);
                // The spectrum's audio source is handed in by the music player (SetAudioSource), not set in the scene.
                var spectrum = inGameScope.GetComponentInChildren(SceneBuilder.Find(ServerScene.InGameManagers[6]), true);
                if (spectrum != null) SceneBuilder.Set(spectrum, "_audioSource", null);
                SceneBuilder.Set(inGameScope, "InGamePresenter", inGameScope.GetComponentInChildren(SceneBuilder.Find(ServerScene.InGameManagers[0]), true));
                scene.Fill(inGameScope, 0);
            }

            // The local objects' manager builds each layout entity from its prefab, injected when instantiated.
            var localObjects = SceneBuilder.Find("Elrenex.Shared.LocalObject.LocalObjectManager");
            scene.DoNotFollow(localObjects);
            var manager = scene.Add(localObjects);
            if (manager != null)
            {
                SceneBuilder.Set(manager, "parentLocalObjectPrefab", scene.Asset("LocalObject", SceneBuilder.Find("Elrenex.Shared.LocalObject.ParentLocalObjectController")).GetComponent(SceneBuilder.Find("Elrenex.Shared.LocalObject.ParentLocalObjectController")));
                scene.Fill(manager, 0);
            }

            Rig(scene);
            // The lobby runner lists the rooms through the NetworkRunner on its own object.
            scene.Together("SubClientRunner", typeof(Fusion.NetworkRunner), SceneBuilder.Find("Elrenex.Core.Fusion.Runner.SubClientRunner"));
            // The room-select popup (a prefab the shortcuts instantiate) with its row prefab.
            scene.Asset("UISelectRoomItem", SceneBuilder.Find("UISelectRoomItem"));
            scene.Asset("RoomSelectPopup", SceneBuilder.Find("RoomSelectPopupManager"));
            var shortcuts = SceneBuilder.Find("Elrenex.Features.Client.Managers.InputDevicesButtonManager");
            scene.DoNotFollow(shortcuts);
            var input = scene.Add(shortcuts);
            if (input != null)
            {
                SceneBuilder.Set(input, "_radialMenu", scene.Get(SceneBuilder.Find("Elrenex.Features.Client.JoyStick.UIRadialMenuController"))?.gameObject);
                scene.Fill(input, 0);
            }
            // The music player's UI: its track row prefab (a toggle), and its loading bar's gradient (two colour stops).
            scene.Asset("UITracksItem", SceneBuilder.Find("Elrenex._App.Core.UI.RENLELOR.NetworkMusicPlayer.PlayMusicTimeSync.UI.UITracksItemController"), typeof(UnityEngine.UI.Toggle));
            scene.Add("Elrenex._App.Core.UI.RENLELOR.NetworkMusicPlayer.PlayMusicTimeSync.UI.UINetworkAudioController");
            var bar = scene.Get(SceneBuilder.Find("TORREBEX.UI.Features.Common.LoadingBarGradient"));
            if (bar != null)
            {
                var stops = (System.Collections.IList)bar.GetType().GetField("colorList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(bar);
                var stop = bar.GetType().GetNestedType("GradiantColorSetting");
                while (stops.Count < 2) stops.Add(Activator.CreateInstance(stop));
            }
            return scene;
        }

        static void Rig(SceneBuilder scene)
        {
            var poseType = SceneBuilder.Find("Elrenex.Features.Client.XR.XrPoseDeviceManager");
            var mirrorType = SceneBuilder.Find("Elrenex.Features.Client.XR.PlayerMirrorViewer");
            var xrInputType = SceneBuilder.Find("Elrenex.Features.Client.XR.Input.XRInput");
            foreach (var t in new[] { poseType, mirrorType, xrInputType }) scene.DoNotFollow(t);
            var rig = scene.Together("XR Rig", typeof(Unity.XR.CoreUtils.XROrigin), SceneBuilder.Find("HardwareComponentReferences"), poseType,
                SceneBuilder.Find("Elrenex._App.Features.CLIENT.SETUP_XR_RIG.Scripts.HeadSetStatus.OpenXRHeadsetPresenceDetector"),
                SceneBuilder.Find("DesktopGrabManager"), mirrorType);
            // The main camera under the rig's camera offset: tagged MainCamera, tracked by its pose driver (which the
            // avatar's height clamps through that offset), faded by the fader the fall reset finds on it.
            var offset = new GameObject("Camera Offset");
            offset.transform.SetParent(rig.transform, false);
            var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            camera.transform.SetParent(offset.transform, false);
            var poseDriver = SceneBuilder.Find("Elrenex.Features.Client.XR.AdvancedTrackedPoseDriver");
            if (poseDriver != null) SceneBuilder.Set(camera.AddComponent(poseDriver), "_cameraXrOffset", offset.transform);
            var fader = SceneBuilder.Find("Elrenex.Features.Client.SceneTransition.AdvancedCameraFader");
            if (fader != null && camera.AddComponent(fader) is Fader fading)
            {
                scene.Fill(fading, 1);
                // The fade renderer before the eyes carries a (blank) material whose colour the fader changes.
                if (fading.target != null) fading.target.material = new Material((Shader)null) { color = Color.clear };
            }
            // The pose manager tracks the camera as the head and a hand under each controller, which it places either side.
            var pose = rig.GetComponent(poseType);
            if (pose != null)
            {
                SceneBuilder.Set(pose, "_xrOrigin", rig.GetComponent<Unity.XR.CoreUtils.XROrigin>());
                SceneBuilder.Set(pose, "_head", camera.transform);
                foreach (var side in new[] { "Left", "Right" })
                {
                    var controller = new GameObject(side + " Controller");
                    controller.transform.SetParent(offset.transform, false);
                    var hand = new GameObject(side + " Hand");
                    hand.transform.SetParent(controller.transform, false);
                    SceneBuilder.Set(pose, "_" + side.ToLowerInvariant() + "Hand", hand.transform);
                }
                scene.Fill(pose, 0);
            }
            // The mirror viewer shows its mirror (a frame holding the avatar's place) in front of the rig.
            var mirror = rig.GetComponent(mirrorType);
            if (mirror != null)
            {
                var prefab = scene.Asset("Mirror", ("Frame", Type.EmptyTypes));
                new GameObject("Avatar").transform.SetParent(prefab.transform.GetChild(0), false);
                SceneBuilder.Set(mirror, "_mirrorPrefab", prefab);
            }
            rig.GetComponent<Unity.XR.CoreUtils.XROrigin>().Camera = camera.GetComponent<Camera>();
            var hardware = rig.GetComponent(SceneBuilder.Find("HardwareComponentReferences"));
            if (hardware != null) SceneBuilder.Set(hardware, "<MainCameraTransform>k__BackingField", camera.GetComponent<Camera>());
            // The XR input's head and hands (each hand with its controller), told apart by their identifiers.
            var xrInput = scene.Add(xrInputType);
            var identifier = SceneBuilder.Find("Elrenex._App.Features.CLIENT.SETUP_XR_RIG.Scripts.Devices.XRObjectIdentifier");
            if (xrInput != null && identifier != null)
                foreach (var part in Enum.GetNames(identifier.GetNestedType("ControllerType")))
                {
                    var go = new GameObject(part);
                    go.transform.SetParent(xrInput.transform, false);
                    SceneBuilder.Set(go.AddComponent(identifier), "Type", Enum.Parse(identifier.GetNestedType("ControllerType"), part));
                    if (part == "Head") SceneBuilder.Set(xrInput, "LocalHeadTransform", go.transform);
                    else SceneBuilder.Set(xrInput, part.Replace("Hand", "Controller"), go.AddComponent(SceneBuilder.Find("Elrenex.Features.Client.XR.Input.LocalController")));
                }
            if (xrInput != null) scene.Fill(xrInput, 0);
            // The radial menu: its object under the rig, shown by the shortcuts, with its pages and menu prefab.
            var radial = SceneBuilder.Find("Elrenex.Features.Client.JoyStick.UIRadialMenuController");
            scene.DoNotFollow(radial);
            var menu = scene.AddChild(radial, rig, "Radial Menu");
            if (menu != null)
            {
                menu.gameObject.SetActive(false);
                var config = ScriptableObject.CreateInstance(SceneBuilder.Find("UIJoystickConfig"));
                var pages = (System.Collections.IList)config.GetType().GetField("uiJoystickDatas").GetValue(config);
                foreach (var (page, keys) in RadialPages)
                    pages.Add(Page(page, keys.Split(' ')));
                SceneBuilder.Set(menu, "_uiJoystickConfig", config);
                SceneBuilder.Set(menu, "_joystickPrefabs", scene.Asset("Radial Menu", typeof(UltimateRadialMenu)));
                scene.Fill(menu, 1);
            }
            // The local player: its visual (avatar body with IK and animator) and the body it moves with its inputs.
            scene.Together("Visual", SceneBuilder.Find("VisualPlayer"), typeof(RootMotion.FinalIK.VRIK), typeof(Animator), SceneBuilder.Find("ReadyPlayerMe.XR.HeightCalibrator"));
            scene.Together("Local Player", typeof(CharacterController),
                SceneBuilder.Find("Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.NewPlayerController.Runtime.Scripts.PlayerController.Input.DesktopLocomotionInput"),
                SceneBuilder.Find("Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.NewPlayerController.Runtime.Scripts.PlayerController.Input.VRLocomotionInput"),
                SceneBuilder.Find("Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.NewPlayerController.Runtime.Scripts.PlayerController.Movement.LocalPlayerMovement"),
                SceneBuilder.Find("LocalPlayerController"));
        }

        static object Page(string page, string[] keys)
        {
            var data = Activator.CreateInstance(SceneBuilder.Find("UIJoystickData"));
            SceneBuilder.Set(data, "joystickMenuType", Enum.Parse(SceneBuilder.Find("JoystickMenuType"), page));
            SceneBuilder.Set(data, "numberButton", keys.Length);
            var buttons = (System.Collections.IList)data.GetType().GetField("buttonInforDatas").GetValue(data);
            for (var i = 0; i < keys.Length; i++)
            {
                var button = Activator.CreateInstance(SceneBuilder.Find("ButtonInforData"));
                SceneBuilder.Set(button, "buttonId", i + 1);
                SceneBuilder.Set(button, "key", keys[i]);
                SceneBuilder.Set(button, "name", keys[i]);
                buttons.Add(button);
            }
            return data;
        }
    }
}
