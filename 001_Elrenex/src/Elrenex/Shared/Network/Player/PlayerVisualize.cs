/*
 * Shows a networked player's avatar, synchronises its nickname and builds its leg IK. Awake adds a
 * grounder with two leg LimbIK chains to the VRIK rig. When the object spawns, the client with
 * input authority sends its nickname to the state authority by RPC. That client also listens for
 * avatar and profile changes and forwards each new prefab URL or nickname the same way. The state
 * authority writes these into networked properties. Proxies read those properties to load the
 * avatar model and fill in the name tag. Each loaded model's mesh is moved onto this object, and
 * the textures and meshes of the previous model are destroyed first.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Fusion;
using Fusion.Addons.HandsSync;
using Newtonsoft.Json;
using ReadyPlayerMe.Core;
using ReadyPlayerMe.XR;
using RootMotion.FinalIK;
using Elrenex._App.Features.CLIENT.SETUP_XR_RIG.Scripts.Devices;
using Elrenex._App.Shared.Datas;
using Elrenex._App.Shared.Datas.ProfileAPI;
using Elrenex._App.Shared.InteractionSystem;
using Elrenex.Core.Ioc;
using Elrenex.Core.RPM;
using Elrenex.Core.Settings;
using Elrenex.Core.Settings.Avatar;
using Elrenex.Service.Profile;
using Elrenex.Shared.DataStorage;
using TORREBEX.UI.Components;
using TORREBEX.UI.Management;
using RENLELOR.Features.MainMenu;
using RENLELOR.Features.Popups;
using UnityEngine;
using VContainer;
using XRObjectIdentifier = Elrenex._App.Features.CLIENT.SETUP_XR_RIG.Scripts.Devices.XRObjectIdentifier;

namespace Elrenex.Shared.Network.Player
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class PlayerVisualize : NetworkBehaviour
    {
        /// <summary>
        /// Each member's numeric value is used directly as a Unity layer index by
        /// ChangePlayerLayer, so these numbers must match the project's layer setup.
        /// </summary>
        public enum LayerType
        {
            PlayerLayer = 3,
            HiddenMeshLayer = 15,
            PlayerNameTag = 19
        }

        /// <summary>
        /// Default heights in metres, chosen by outfit gender in AvatarDefaultHeight.
        /// </summary>
        private const float MALE_DEFAULT_HEIGHT = 1.7f;
        private const float FEMALE_DEFAULT_HEIGHT = 1.6f;
        
        private Animator _animator;
        private AvatarObjectLoader _avatarLoader;
        private AvatarSettings _avatarSettings;
        private HandJoystickLocomotionHandle handJoystickLocomotionHandle;
        /// <summary>
        /// Set only on the client with input authority in Spawned; the culling-mask code in
        /// DelayUpdateNameTagVisibility runs only on that same client.
        /// </summary>
        private int _nameTagLayerIndex;

        /// <summary>
        /// Animator parameter IDs are hashed once and shared by all instances, so SetPose avoids
        /// hashing a string on every call.
        /// </summary>
        private readonly static int LHandPose = Animator.StringToHash("L_Hand_Pose");
        private readonly static int RHandPose = Animator.StringToHash("R_Hand_Pose");

        /// <summary>
        /// Prefab URL of the current avatar, written only through RPC_LoadNewAvatarData on the
        /// state authority; it holds at most 128 characters.
        /// </summary>
        [Networked]
        private NetworkString<_128> AvatarPrefabURL { get; set; }

        [Networked]
        [field: SerializeField]
        private NetworkString<_64> NickName { get; set; }

        public XRObject _leftHandPhysics;
        public XRObject _rightHandPhysics;
        
        public NetworkHandIK _leftHandIK;
        public NetworkHandIK _rightHandIK;
        public Transform _headIK;

        public HeightCalibrator heightCalibrator;

        public NetworkBonesStateSync networkBonesStateSyncLeftHand;
        public NetworkBonesStateSync networkBonesStateSyncRightHand;

        public NetworkHand leftNetworkHand;
        public NetworkHand rightNetworkHand;

        public NetworkPlayerAnimationController networkPlayerAnimationController;

        [SerializeField]
        private GameObject[] visualGameObjects;
        [SerializeField]
        private LayerMask _grounderLayerMask;

        [SerializeField] 
        private AudioSource _voiceAudioSource;
        [SerializeField]
        private ParticleSystem loadAvatarEffect;
        [SerializeField]
        private PlayerNameTagController playerNameTagController;

        /// <summary>
        /// SetAvatarMetaData overwrites its gender and body type in Awake, so AvatarDefaultHeight
        /// gives 1.7 whenever this is assigned.
        /// </summary>
        public AvatarData avatarData;
        public VRIK vrik;
        public AvatarConfig _avatarConfig;
        
        /// <summary>
        /// If avatarData is null, the null-conditional comparison is false and the result is 1.6,
        /// the female height.
        /// </summary>
        public float AvatarDefaultHeight
        {
            get
            {
                return avatarData?.AvatarMetadata.OutfitGender == OutfitGender.Masculine ? MALE_DEFAULT_HEIGHT : FEMALE_DEFAULT_HEIGHT;
            }
        }

        [Inject] private ClientDataStorage _clientDataStorage;
        [Inject] private PopupManager _popupManager;
        [Inject] private WindowManager windowManager;
        [Inject] private ProfileServiceClient profileServiceClient;
        [Inject] private GlobalSettingsManager globalSettingsManager;
        public Animator Animator => _animator;

        public event Action OnAvatarLoaded;

        /// <summary>
        /// Runs once the object joins the network session. The blocks are independent, so a single
        /// instance can match several of these authority checks.
        /// </summary>
        public override void Spawned()
        {
            if (HasInputAuthority)
            {
                // The local profile nickname is pushed at spawn, so the networked NickName is
                // filled before any later profile update arrives.
                var myNickName = _clientDataStorage.PlayerProfile.NickName;
                RPC_ChangeNickName(myNickName);
                _nameTagLayerIndex = LayerMask.NameToLayer("PlayerNameTag");
                _clientDataStorage.OnCurrentAvatarChanged += OnNewAvatarUpdated;
                profileServiceClient.OnProfileServiceUpdated += ProfileServiceUpdatedHandler;
            }

            // Avatar settings are applied at once with the current values, then again on each
            // later change through the subscription.
            if (!HasStateAuthority)
            {
                _avatarSettings = globalSettingsManager.GetAvatarSettings();
                if(_avatarSettings)
                {
                    _avatarSettings.Subscribe(OnAvatarSettingsUpdated);
                    OnAvatarSettingsUpdated(_avatarSettings);
                }
            }

            if (IsProxy)
            {
                // A proxy that spawns after the URL has been set loads the avatar immediately; an
                // empty URL means none has been chosen yet.
                if (!string.IsNullOrEmpty(AvatarPrefabURL.ToString()))
                {
                    AvatarLoader(AvatarPrefabURL.ToString());
                }
            }

            if (IsProxy)
            {
                if (!string.IsNullOrEmpty(NickName.ToString()))
                {
                    playerNameTagController.UpdateNameTag(NickName.ToString(), true);
                }
            }
        }

        /// <summary>
        /// Runs before Spawned, so the IK rig, the face handlers and the metadata exist before any
        /// avatar is loaded.
        /// </summary>
        private void Awake()
        {
            loadAvatarEffect.Stop();
            vrik = GetComponent<VRIK>();
            _animator = GetComponent<Animator>();

            SetupLegIkAndFGrounder(vrik);
            SetAnimatorController();
            SetAvatarMetaData();
        }

        /// <summary>
        /// Cancels the pending load and removes the same handlers that Spawned added, under the
        /// same authority checks, so no callbacks reach a despawned object.
        /// </summary>
        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            _avatarLoader?.Cancel();
            if (HasInputAuthority)
            {
                _clientDataStorage.OnCurrentAvatarChanged -= OnNewAvatarUpdated;
                profileServiceClient.OnProfileServiceUpdated -= ProfileServiceUpdatedHandler;
            }

            if (_avatarSettings && !HasStateAuthority)
            {
                _avatarSettings.Unsubscribe(OnAvatarSettingsUpdated);
            }
        }
        
        /// <summary>
        /// Adds a new component on every call; callers are expected to keep the returned handle
        /// rather than call this twice.
        /// </summary>
        public HandJoystickLocomotionHandle SetHandJoystickLocomotion()
        {
            handJoystickLocomotionHandle = gameObject.AddComponent<HandJoystickLocomotionHandle>();
            handJoystickLocomotionHandle.SetupHandJoystickReference(_animator);
            return handJoystickLocomotionHandle;
        }
        
        private void SetAvatarMetaData()
        {
            if(!avatarData) return;
            avatarData.AvatarMetadata.OutfitGender = OutfitGender.Masculine;
            avatarData.AvatarMetadata.BodyType = BodyType.FullBodyXR;
        }

        private void OnAvatarChanged()
        {
            if (!string.IsNullOrEmpty(AvatarPrefabURL.ToString()))
            {
                AvatarLoader(AvatarPrefabURL.ToString());
            }
        }

        public void OnNewAvatarUpdated()
        {
            // Takes the prefab URL of the first version of the current avatar; a missing avatar or
            // version list gives null and sends nothing.
            var avatarPrefabUrl = _clientDataStorage.CurrentAvatar?.versions?[0]?.prefabUrl;

            if(!string.IsNullOrEmpty(avatarPrefabUrl))
            {
                RPC_LoadNewAvatarData(avatarPrefabUrl);
            }
        }

        /// <summary>
        /// Only the input-authority client can call this, and it runs on the state authority, which
        /// alone may write the networked property.
        /// </summary>
        [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
        private void RPC_LoadNewAvatarData(string prefabUrl)
        {
            AvatarPrefabURL = prefabUrl;
        }

        /// <summary>
        /// Starts the loading effect, cancels any earlier load and begins loading the given URL.
        /// OnModelLoaded or OnLoadFailed then stops the effect.
        /// </summary>
        private void AvatarLoader(string prefabUrl)
        {
            loadAvatarEffect.Play();
            _avatarLoader?.Cancel();
            // Each call builds a new loader and overwrites the field. Despawn cancels only the
            // latest one.
            _avatarLoader = new AvatarObjectLoader(true)
            {
                AvatarConfig = _avatarConfig
            };

            _avatarLoader.LoadAvatarAsync(prefabUrl);

            // The completion task is discarded, so an exception thrown from OnModelLoaded is not
            // observed here.
            _avatarLoader.OnCompleted += (sender, e) =>
            {
                _ = OnModelLoaded(sender, e);
            };

            // The URL is captured so that the failure log names the model that failed.
            _avatarLoader.OnFailed += (sender, e) =>
            {
                OnLoadFailed(sender, e, prefabUrl);
            };
        }

        private async void OnLoadFailed(object sender, FailureEventArgs failureEventArgs, string avatarUrl)
        {
            Debug.LogWarning("Load avatar failed !!! " + avatarUrl + "\n " + JsonConvert.SerializeObject(failureEventArgs));
            //Hide avatar loading animation.
            loadAvatarEffect.Stop();

            // Only the owning client is asked to retry; other peers just log the failure and stop
            // the effect.
            if (!HasInputAuthority) return;

            var popupConfig = new PopupConfig
            {
                Message = "Avatar model loading failed, do you want to download again?",
            };

            var confirmPopup = await _popupManager.Show<ConfirmPopup>(windowManager.GetWindow<CenterWindow>().transform, false, popupConfig);

            // The handler removes itself on its first call, so each popup triggers at most one
            // retry, whichever button is pressed.
            Action<bool> confirmHandler = null;
            confirmHandler = async (bool isConfirm) =>
            {
                confirmPopup.OnActionConfirm -= confirmHandler;
                if (isConfirm)
                {
                    await _popupManager.Hide<ConfirmPopup>();
                    // Reloads the URL already held in the networked property locally; writing the
                    // same value again would raise no change, so the load is started directly.
                    AvatarLoader(AvatarPrefabURL.ToString());
                }
            };

            confirmPopup.OnActionConfirm += confirmHandler;
        }

        /// <summary>
        /// Awaits nothing, so UpdateAvatar runs synchronously when the loader's completion event
        /// fires.
        /// </summary>
        private async Task OnModelLoaded(object sender, CompletionEventArgs args, Action onCompleted = null)
        {
            UpdateAvatar(args);
        }

        private void UpdateAvatar(CompletionEventArgs newAvatar)
        {
            // The first load skips the cleanup, so any meshes and textures the object had before
            // its first avatar load are kept.
            if(_isFirstLoadDone)
            {
                FreeOldAvatarResources();
            }
            // After the mesh is moved onto this object, the loaded model GameObject is no longer
            // needed and is destroyed below.
            AvatarMeshHelper.TransferMesh(newAvatar.Avatar, gameObject);
            // Only the owning client recalibrates height and raises OnAvatarLoaded; proxies just
            // show the new mesh.
            if(HasInputAuthority)
            {
                StartCoroutine(CalibrateHeightCalibrator());
                OnAvatarLoaded?.Invoke();
            }
            loadAvatarEffect.Stop();
		    Destroy(newAvatar.Avatar);
            
            _isFirstLoadDone = true;
        }

        /// <summary>
        /// Destroys the assets of every skinned mesh renderer under this object before a new mesh
        /// replaces them, so that repeated avatar changes do not pile up textures and meshes in
        /// memory.
        /// </summary>
        private void FreeOldAvatarResources()
        {
            var skins = GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (var skin in skins)
            {
                if (skin.sharedMaterials != null)
                {
                    foreach (var material in skin.sharedMaterials)
                    {
                        if (material == null) continue;
                        // Texture property names as read from the loaded avatar materials; a
                        // material that lacks a property is skipped by HasProperty.
                        string[] textureKeys = {
                            "baseColorTexture",
                            "normalTexture",
                            "metallicRoughnessTexture",
                            "emissiveTexture",
                            "transmissionTexture",
                            "occlusionTexture"
                        };

                        foreach (var key in textureKeys)
                        {
                            if (material.HasProperty(key))
                            {
                                var texture = material.GetTexture(key);
                                if (texture != null)
                                {
                                    Destroy(texture);
                                }
                            }
                        }
                    }
                    // This check sits inside the material check, so a renderer whose material
                    // array is null keeps its mesh.
                    if (skin.sharedMesh != null)
                    {
                        Destroy(skin.sharedMesh);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the RPC only when the name actually differs from the networked one, which avoids
        /// redundant network writes; a null profile is ignored.
        /// </summary>
        void ProfileServiceUpdatedHandler(ProfileData profileData)
        {
            if (profileData == null) return;
            if (profileData.NickName != NickName.ToString())
            {
                RPC_ChangeNickName(profileData.NickName);
            }
        }

        [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
        void RPC_ChangeNickName(string nickName)
        {
            NickName = nickName;
        }

        /// <summary>
        /// Only proxies show another player's name tag; the local player's own tag is not updated
        /// here.
        /// </summary>
        void OnNickNameChanged()
        {
            if (IsProxy)
            {
                if (playerNameTagController != null)
                {
                    playerNameTagController.UpdateNameTag(NickName.ToString(), true);
                }
            }
        }

        /// <summary>
        /// Entries that are null in the serialized array are skipped. For example, PlayerNameTag
        /// sets each object's layer to 19.
        /// </summary>
        public void ChangePlayerLayer(LayerType layer)
        {
            foreach (var go in visualGameObjects)
            {
                if (go == null) continue;
                go.layer = (int)layer;
            }
        }

        /// <summary>
        /// Reads only the name-tag fields; other avatar settings have no effect here.
        /// </summary>
        private void OnAvatarSettingsUpdated(AvatarSettings avatarSettings)
        {
            var showNameTag = avatarSettings.ShowName;
            var sizeNameTag = avatarSettings.FontSizeName;
            UpdateNameTagVisibility(showNameTag, sizeNameTag);
        }

        private void UpdateNameTagVisibility(bool isShowNameTag, float size)
        {
            // Each call starts its own coroutine. Several quick settings changes are therefore
            // each applied after a one-second wait, in the order they were made.
            StartCoroutine(DelayUpdateNameTagVisibility(isShowNameTag, size));
        }

        private IEnumerator DelayUpdateNameTagVisibility(bool isShowNameTag, float size)
        {
            yield return new WaitForSeconds(1f);
            // The font size applies only to tags of other players, shown on proxies.
            if (playerNameTagController != null && IsProxy)
            {
                playerNameTagController.UpdateNameTagSize(size);
            }
            if (HasInputAuthority)
            {
                if (isShowNameTag)
                {
                    if (Camera.main == null) yield break;
                    // Sets or clears the name-tag layer bit in the main camera's mask. For
                    // example, layer 19 sets bit 1 << 19 = 524288. Any other bits are left
                    // unchanged.
                    Camera.main.cullingMask |= 1 << _nameTagLayerIndex;
                }
                else
                {
                    if (Camera.main != null)
                    {
                        Camera.main.cullingMask &= ~(1 << _nameTagLayerIndex);
                    }
                }
            }
        }

        /// <summary>
        /// async void with an empty catch, so a failed nickname lookup leaves the tag unchanged and
        /// raises nothing to the caller.
        /// </summary>
        public async void ShowPlayerNameTag(string id)
        {
            try
            {
                if (playerNameTagController != null && IsProxy)
                {
                    // Looks up the nickname for the given id through the profile service and shows
                    // it only if it is not empty.
                    var nickName = await profileServiceClient.GetNickNameById(id);
                    if (!string.IsNullOrEmpty(nickName))
                    {
                        if (HasInputAuthority)
                        {
                            RPC_ChangeNickName(nickName);
                        }
                        playerNameTagController.UpdateNameTag(nickName, true);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Builds a Grounder child holding one LimbIK per leg, chained thigh to calf to foot from
        /// the VRIK references, and adds a GrounderIK that moves those legs and the pelvis to fit
        /// the ground on the layers in _grounderLayerMask.
        /// </summary>
        private void SetupLegIkAndFGrounder(VRIK vrik)
        {
            var grounder = new GameObject("Grounder");
            var leftIK = new GameObject("Left leg IK");
            var rightIK = new GameObject("Right leg IK");

            grounder.transform.SetParent(vrik.transform, false);
            leftIK.transform.SetParent(grounder.transform, false);
            rightIK.transform.SetParent(grounder.transform, false);

            var leftThigh = vrik.references.leftThigh;
            var leftCalf = vrik.references.leftCalf;
            var leftFoot = vrik.references.leftFoot;

            var leftLimbIK = leftIK.AddComponent<LimbIK>();

            leftLimbIK.fixTransforms = true;
            leftLimbIK.solver.SetChain(leftThigh, leftCalf, leftFoot, vrik.transform);
            leftLimbIK.solver.goal = AvatarIKGoal.LeftFoot;
            leftLimbIK.solver.bendModifier = IKSolverLimb.BendModifier.Animation;
            // The two bend normals differ in the sign of their y and z parts, so the knees of the
            // two legs bend as mirror images.
            leftLimbIK.solver.bendNormal = new Vector3(0.0272904742f, -0.00353796548f, 0.0137818181f);

            var rightThigh = vrik.references.rightThigh;
            var rightCalf = vrik.references.rightCalf;
            var rightFoot = vrik.references.rightFoot;

            var rightLimbIK = rightIK.AddComponent<LimbIK>();

            rightLimbIK.fixTransforms = true;
            rightLimbIK.solver.SetChain(rightThigh, rightCalf, rightFoot, vrik.transform);
            rightLimbIK.solver.goal = AvatarIKGoal.RightFoot;
            rightLimbIK.solver.bendModifier = IKSolverLimb.BendModifier.Animation;
            rightLimbIK.solver.bendNormal = new Vector3(0.0273454525f, 0.00353784598f, -0.0137074702f);

            var grounderIK = grounder.AddComponent<GrounderIK>();
            var solver = grounderIK.solver;

            // Only colliders on these layers count as ground for foot placement.
            solver.layers = _grounderLayerMask;

            // The order of the legs array is left and then right, matching the chains built above.
            grounderIK.legs = new IK[]
            {
                leftLimbIK,
                rightLimbIK
            };

            grounderIK.pelvis = vrik.references.pelvis;
            grounderIK.characterRoot = vrik.references.root;
            grounderIK.rootRotationSpeed = 5f;
            grounderIK.maxRootRotationAngle = 45f;

            solver.maxStep = 0.8f;
            solver.heightOffset = 0f;
            solver.footSpeed = 2.5f;
            solver.footRadius = 0.15f;
            solver.prediction = 0.05f;
            solver.footRotationWeight = 1f;
            solver.footRotationSpeed = 7f;
            solver.maxFootRotationAngle = 45f;
            solver.rotateSolver = false;
            solver.pelvisSpeed = 5f;
            solver.pelvisDamper = 0;
            solver.rootSphereCastRadius = 0.1f;
            solver.overstepFallsDown = true;
            solver.quality = Grounding.Quality.Best;
        }

        /// <summary>
        /// Writes the pose index to the animator parameter of the matching hand; any other
        /// controller type is ignored.
        /// </summary>
        public void SetPose(XRObjectIdentifier.ControllerType type, int value)
        {
            if (type == XRObjectIdentifier.ControllerType.LeftHand)
            {
                _animator.SetInteger(LHandPose, value);
            }
            else if (type == XRObjectIdentifier.ControllerType.RightHand)
            {
                _animator.SetInteger(RHandPose, value);
            }
        }

        public void SetIdleClip(XRObjectIdentifier.ControllerType type)
        {
        }

        /// <summary>
        /// Called from Awake. Adds eye animation to every non-state-authority instance.
        /// Voice-driven mouth animation is added only to remote players' avatars, using the
        /// serialized voice source.
        /// </summary>
        private void SetAnimatorController()
        {
            if (HasStateAuthority) return;
            gameObject.AddComponent<EyeAnimationHandler>();
            if (!HasInputAuthority)
            {
                gameObject.AddComponent<MouthVoiceHandler>().AudioSource = _voiceAudioSource;
            }
        }

        private IEnumerator CalibrateHeightCalibrator()
        {
            // The calibration runs two seconds after the load, not in the same frame as the mesh
            // transfer.
            yield return new WaitForSeconds(2f);
            heightCalibrator.CalibrateHeight();
        }
        /// <summary>
        /// Set after each successful load, so from the second load onward the old avatar's assets
        /// are destroyed before the new mesh is moved in.
        /// </summary>
        bool _isFirstLoadDone = false;
    }
}
