/*
 * Builds a hidden, IK-driven copy of the player's avatar on the local client and feeds its solved
 * hand positions to the local hand controllers. Awake always creates two ArmIK objects under
 * _playerRigIkParent. Spawned then removes the component unless this copy has input authority
 * without state authority, finds the left and right LocalControllers under the scene's
 * LocalInputBase, and finds the XR pose manager. OnAvatarLoaded clones a loaded avatar and hides
 * its renderers. If the clone carries a VRIK, its arms and head are aimed at the XR poses, so each
 * solver pass reports the avatar's hand bone positions back to the controllers.
 */
using System.Threading.Tasks;
using Fusion;
using RootMotion.FinalIK;
using Elrenex._App.Features.CLIENT.SETUP_XR_RIG.Scripts.Devices;
using Elrenex.Core.Fusion.Player.Loader;
using Elrenex.Core.Log;
using Elrenex.Features.Client.XR;
using Elrenex.Features.Client.XR.Input;
using UnityEngine;

namespace Elrenex.Shared.Network.Player.Ik
{
    public class PlayerRigIkBuilder : NetworkBehaviour
    {
        /// <summary>
        /// This is the parent of both ArmIK objects and of the cloned avatar.
        /// </summary>
        [SerializeField] private Transform _playerRigIkParent;

        [Header("InitOnRuntime")]
        [SerializeField]
        private ArmIK _leftHandIk;

        [SerializeField] private ArmIK _rightHandIk;

        //Local input
        [SerializeField] private LocalController _leftHandController;
        [SerializeField] private LocalController _rightHandController;

        //Load Player Visual(VisualAvatar => VirtualRigIk)
        [SerializeField] private PlayerVisualLoader _playerVisualLoader;
        [SerializeField] private XrPoseDeviceManager _xrPose;

        private void Awake()
        {
            //Create HandIk
            var leftHandIKGo = new GameObject("LeftHandIK");
            leftHandIKGo.transform.SetParent(_playerRigIkParent, false);
            var rightHandIKGo = new GameObject("RightHandIK");
            rightHandIKGo.transform.SetParent(_playerRigIkParent, false);

            // These are created in Awake, before Spawned can destroy the component; destroying the
            // component leaves these GameObjects in place.
            _leftHandIk = leftHandIKGo.AddComponent<ArmIK>();
            _rightHandIk = rightHandIKGo.AddComponent<ArmIK>();
        }

        public override void Spawned()
        {
            // Only a client holding input authority and no state authority keeps this component;
            // for example, a host that owns its own player has both and loses it.
            if (HasInputAuthority == false || HasStateAuthority)
            {
                Destroy(this);
                return;
            }

            SetAvatarHandBoneToLocalInputDevice();

            // The true argument lets the search include an inactive XrPoseDeviceManager.
            _xrPose = FindObjectOfType<XrPoseDeviceManager>(true);
        }

        /// <summary>
        /// Set Bone pose to local input Device
        /// </summary>
        public void SetAvatarHandBoneToLocalInputDevice()
        {
            var localInput = FindObjectOfType<LocalInputBase>();
            if (localInput != null)
            {
                // Each XRObjectIdentifier typed LeftHand or RightHand fills the matching
                // controller field, and other types are ignored. A later match overwrites an
                // earlier one, with null if that object has no LocalController.
                foreach (XRObjectIdentifier xrObjectIdentity in localInput.GetComponentsInChildren<XRObjectIdentifier>())
                {
                    switch (xrObjectIdentity.Type)
                    {
                        case XRObjectIdentifier.ControllerType.LeftHand:
                            xrObjectIdentity.gameObject.TryGetComponent(out _leftHandController);
                            break;
                        case XRObjectIdentifier.ControllerType.RightHand:
                            xrObjectIdentity.gameObject.TryGetComponent(out _rightHandController);
                            break;
                    }
                }
            }
            else
            {
                LogHelper.LogError("Not found LOCAL XR_ORIGIN INPUT !!!");
            }
        }

        private void LoadAvatarRigIk()
        {
            TryGetComponent(out _playerVisualLoader); //Load PlayerVisualLoader script(LoadAvatar)
        }

        private async void OnAvatarLoaded(GameObject goVisualAvatar)
        {
            await Task.Delay(180);
            // Instantiate already parents the clone under _playerRigIkParent while keeping local
            // values, and the SetParent below repeats that.
            var rigIkAvatarGo = Instantiate(goVisualAvatar, _playerRigIkParent, false);
            rigIkAvatarGo.name = "PlayerRigIk";

            rigIkAvatarGo.transform.SetParent(_playerRigIkParent, false);
            // Every GameObject holding a Renderer is deactivated, inactive ones included, so the
            // clone is never drawn.
            HideAvatarRender(rigIkAvatarGo.transform);

            if (rigIkAvatarGo.TryGetComponent(out VRIK vrik))
            {
                SetAvatarHandBonePosition(vrik);
            }
            else
            {
                LogHelper.LogError("avatarRigIk [VRIK] is null !!!", rigIkAvatarGo);
            }
        }

        private void SetAvatarHandBonePosition(VRIK vrik)
        {
            // These hold the hand bone transforms themselves, and .position is read inside the
            // callback, so each pass sends the freshly solved world positions.
            var leftHandWorldPos = vrik.references.leftHand;
            var rightHandWorldPos = vrik.references.rightHand;

            vrik.solver.leftArm.target = _xrPose.LeftHand;
            vrik.solver.rightArm.target = _xrPose.RightHand;

            // The head target is the first child of the XR head transform.
            vrik.solver.spine.headTarget = _xrPose.Head.GetChild(0);

            // Because this uses +=, every call adds another handler, and both controller fields
            // are dereferenced on each solver pass.
            vrik.solver.OnPostUpdate += () =>
            {
                _leftHandController.SetAvatarHandPositionOverride(leftHandWorldPos.position);
                _rightHandController.SetAvatarHandPositionOverride(rightHandWorldPos.position);
            };
        }
        private void HideAvatarRender(Transform avatarRigIk)
        {
            foreach (var meshRenderer in avatarRigIk.GetComponentsInChildren<Renderer>(true))
            {
                meshRenderer.gameObject.SetActive(false);
            }
        }

        private void SetupArmIk(Animator animator)
        {
            SetupEachArmIk(_leftHandIk, animator, true);
            SetupEachArmIk(_rightHandIk, animator);
        }

        private void SetupEachArmIk(
            ArmIK armIK,
            Animator animator,
            bool isLeft = false)
        {
            // The chest reference is the first child of the Chest bone, not the Chest bone itself.
            var chest = animator.GetBoneTransform(HumanBodyBones.Chest).GetChild(0);
            var shoulder = animator.GetBoneTransform(isLeft
                ? HumanBodyBones.LeftShoulder
                : HumanBodyBones.RightShoulder);
            var upperArm = animator.GetBoneTransform(isLeft
                ? HumanBodyBones.LeftUpperArm
                : HumanBodyBones.RightUpperArm);
            var foreArm = animator.GetBoneTransform(isLeft
                ? HumanBodyBones.LeftLowerArm
                : HumanBodyBones.RightLowerArm);
            var hand = animator.GetBoneTransform(isLeft
                ? HumanBodyBones.LeftHand
                : HumanBodyBones.RightHand);

            armIK.solver.isLeft = isLeft;
            armIK.solver.chest.transform = chest;
            armIK.solver.shoulder.transform = shoulder;
            armIK.solver.upperArm.transform = upperArm;
            armIK.solver.forearm.transform = foreArm;
            armIK.solver.hand.transform = hand;
            armIK.solver.IKPositionWeight = 1;
            armIK.solver.IKRotationWeight = 1;

            // OnPostUpdate is assigned rather than added, so it replaces any earlier handler, and
            // the lambda captures that arm's hand bone.
            if (isLeft)
            {
                armIK.solver.OnPostUpdate = () =>
                {
                    UpdateHandAvatarWorldPos(hand, true);
                };
            }
            else
            {
                armIK.solver.OnPostUpdate = () =>
                {
                    UpdateHandAvatarWorldPos(hand, false);
                };
            }
        }

        private void UpdateHandAvatarWorldPos(Transform hand, bool isLeftHand)
        {
            var localControllers = isLeftHand
                ? _leftHandController
                : _rightHandController;

            localControllers.SetAvatarHandPositionOverride(hand.position);
        }
    }
}
