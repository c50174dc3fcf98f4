/*
 * Turns a loaded avatar model into an IK-driven body. When the sibling PlayerVisualLoader reports
 * an avatar, it attaches an Animator with the configured controller and measures the avatar's
 * height for the local player. It then adds and configures VRIK with leg LimbIKs under a
 * GrounderIK, calibrates head and hand targets, and adds forearm twist relaxers. Head and hand
 * targets come from PlayerKCC when it is assigned, otherwise from the serialized bot rig
 * transforms, and the input-authority copy swaps its head target for the XR head pose found in
 * Spawned. OnIKSetupCompleted fires with the new VRIK before the hand targets are re-parented, and
 * EnableHandSolverIk can later switch the arm weights on or off.
 */
using System;
using Fusion;
using RootMotion.FinalIK;
using Elrenex.Core.Fusion.Player.Loader;
using Elrenex.Core.Log;
using Elrenex.Features.Client.XR;
using Elrenex.Features.Client.XR.Input;
using UnityEngine;

namespace Elrenex.Shared.Network.Player.Ik
{
    public class PlayerAvatarIkMaker : NetworkBehaviour
    {
        /// <summary>
        /// _headTransform, _leftHandTransform and _rightHandTransform are the fallback calibration
        /// targets, read only when _playerKCC is unassigned.
        /// </summary>
        [Header("RigTransform for BOT")]
        [SerializeField] private Transform _headTransform;

        [SerializeField] private Transform _leftHandTransform;
        [SerializeField] private Transform _rightHandTransform;

        [Header("Animation Controller for Player IK")]
        [SerializeField] private RuntimeAnimatorController _playerAnimatorController;

        /// <summary>
        /// These are the physics layers the grounding solver uses to place feet;
        /// SetupLegIkAndFGrounder copies the mask into the solver once per avatar.
        /// </summary>
        [SerializeField] private LayerMask _grounderLayerMask;

        /// <summary>
        /// When set, its Head and grabber transforms become the VRIK calibration targets instead of
        /// the bot rig fields.
        /// </summary>
        [SerializeField] private PlayerKCC _playerKCC;
        [SerializeField] private Transform _networkedRig;

        [Header("Component init in runtime")]
        [SerializeField] private Animator _playerAnimator;

        /// <summary>
        /// SetupIk assigns this, so it stays null until an avatar loads, which is what
        /// EnableHandSolverIk checks before touching weights.
        /// </summary>
        [SerializeField] private VRIK _vrik;

        [SerializeField] private XrPoseDeviceManager _xrPose;
        /// <summary>
        /// SetupIk invokes this once per avatar with the calibrated VRIK, while the arm targets are
        /// still the calibration targets and before ReTargetHandIk replaces them.
        /// </summary>
        public Action<VRIK> OnIKSetupCompleted;

        private void Awake()
        {
            // The listener is added in Awake so it is in place before an avatar load can finish;
            // without a PlayerVisualLoader on the same object no IK is ever built.
            if (TryGetComponent<PlayerVisualLoader>(out var avatarLoader))
            {
                avatarLoader.OnAvatarLoaded.AddListener(OnAvatarLoaded);
            }
            else
            {
                LogHelper.LogError("Not found PlayerVisualLoader", gameObject);
            }
        }

        public override void Spawned()
        {
            if (HasInputAuthority)
            {
                // Only the input-authority copy looks up the XR pose manager, and CalibrateAvatar
                // reads _xrPose.Head only for that copy.
                _xrPose = FindObjectOfType<XrPoseDeviceManager>();
            }
        }

        private void OnAvatarLoaded(GameObject avatar)
        {
            // Order matters: SetupPlayerHeight reads _playerAnimator, which SetupPlayerAnimator
            // assigns just before it.
            SetupPlayerAnimator(avatar);
            SetupPlayerHeight();
            SetupIk(avatar);
        }

        private void SetupPlayerHeight()
        {
            // Only the local player's height feeds the tracked pose driver, so remote copies skip
            // the measurement.
            if (!HasInputAuthority) return;
            if (!_playerAnimator.isHuman)
            {
                LogHelper.LogError("Avatar is not humanoid, cant set player Height", gameObject);
                return;
            }

            // Height is the world y of the RightEye bone minus that of the RightToes bone in the
            // avatar's current pose; for example, eye at 1.62 and toes at 0.02 gives 1.60.
            var headTransform = _playerAnimator.GetBoneTransform(HumanBodyBones.RightEye);
            var leftArm = _playerAnimator.GetBoneTransform(HumanBodyBones.RightToes);
            if (headTransform == null || leftArm == null)
            {
                LogHelper.LogError("Eye or toe bone not found, cant set player Height", gameObject);
                return;
            }

            var headHeight = headTransform.position.y;
            var leftArmHeight = leftArm.position.y;
            var playerHeight = headHeight - leftArmHeight;

            // The true argument lets the search also return a driver on an inactive object.
            var dollPositionTarget = FindObjectOfType<AdvancedTrackedPoseDriver>(true);

            if (dollPositionTarget == null)
            {
                LogHelper.LogError("[AdvancedTrackedPoseDriver is null ] Cant set player Height  " + playerHeight);
                return;
            }

            dollPositionTarget.MaxAvatarHeight = playerHeight;
        }

        private void SetupIk(GameObject avatar)
        {
            // A new VRIK is added on every avatar load, so each loaded avatar gets its own solver.
            _vrik = avatar.AddComponent<VRIK>();
            _vrik.AutoDetectReferences();
            // Animated locomotion mode leaves leg motion to the Animator instead of VRIK's
            // procedural stepping.
            _vrik.solver.locomotion.mode = IKSolverVR.Locomotion.Mode.Animated;

            SetupLegIkAndFGrounder(_vrik);
            CalibrateAvatar(_vrik);
            SetupTwistRelaxer(_vrik);
            // Listeners receive the VRIK while the arm targets are still the calibration targets.
            OnIKSetupCompleted?.Invoke(_vrik);
            ReTargetHandIk(_vrik);
        }

        //Create new transform target for left & right hand
        private void ReTargetHandIk(VRIK vrik)
        {
            // Each current arm target becomes the parent of a new child rotated 90 degrees about
            // local z (left) or -90 (right). The solver then follows the child, so the hand keeps
            // the original target's position but gains that fixed roll.
            var transformLeftTarget = vrik.solver.leftArm.target;
            var transformRightTarget = vrik.solver.rightArm.target;

            var reTargetLeftIk = new GameObject("ReTargetLeftIk");
            reTargetLeftIk.transform.SetParent(transformLeftTarget, false);
            reTargetLeftIk.transform.localEulerAngles = new Vector3(0, 0, 90);

            var reTargetRightIk = new GameObject("RetargetRightIk");
            reTargetRightIk.transform.SetParent(transformRightTarget, false);
            reTargetRightIk.transform.localEulerAngles = new Vector3(0, 0, -90);

            vrik.solver.leftArm.target = reTargetLeftIk.transform;
            vrik.solver.rightArm.target = reTargetRightIk.transform;
        }

        private void CalibrateAvatar(VRIK vrik)
        {
            Transform headTarget, leftHandTarget, rightHandTarget;
            // With no PlayerKCC the bot rig fields are used, so bots need those three transforms
            // assigned.
            if (_playerKCC != null)
            {
                headTarget = _playerKCC.Head; //find head target
                leftHandTarget = _playerKCC.LeftGrabber.transform; //find left hand target
                rightHandTarget = _playerKCC.RightGrabber.transform; //find right hand target
            }
            else
            {
                headTarget = _headTransform;
                leftHandTarget = _leftHandTransform;
                rightHandTarget = _rightHandTransform;
            }

            if (HasInputAuthority)
            {
                // For the local player the XR head transform is reset and stripped of children,
                // then used directly as the head target, overriding both the KCC head and the bot
                // head.
                headTarget = MakeParentEmpty(_xrPose.Head);
            }

            // These vectors are passed positionally to the calibrator: the head gets (0, 0.13,
            // 0.148) and a zero vector, and the hands get a zero vector and then (0, 0, 90).
            Vector3 headRootOffset = new Vector3(0, 0.13f, 0.148f);
            Vector3 handRootOffset = Vector3.zero;
            Vector3 leftRootOffset = Vector3.zero;
            Vector3 rightRootOffset = new Vector3(0, 0, 90);


            LogHelper.LogWarning($"Avatar {vrik.gameObject.name} Calibrated ........ !");
            VRIKCalibrator.CalibrateHead(vrik, headTarget, headRootOffset, handRootOffset);
            VRIKCalibrator.CalibrateHands(vrik, leftHandTarget, rightHandTarget, leftRootOffset, rightRootOffset);
        }

        private static void SetupTwistRelaxer(VRIK vrik)
        {
            // Each forearm must have at least one child, because GetChild(0) is called on it; that
            // child gets a TwistRelaxer, and one already present is reused.
            var references = vrik.references;

            var leftForeArm = references.leftForearm;
            var leftForeArmChild = leftForeArm.transform.GetChild(0);

            if (!leftForeArmChild.TryGetComponent(out TwistRelaxer leftArmTwistRelaxer))
                leftArmTwistRelaxer = leftForeArmChild.gameObject.AddComponent<TwistRelaxer>();

            // Each arm gets two solvers, the forearm's child first and then the forearm itself,
            // both at full weight with a 0.5 parent-child crossfade.
            var childTwistSolver = new TwistSolver
            {
                transform = leftForeArmChild,
                weight = 1,
                parentChildCrossfade = 0.5f
            };
            var twistSolver = new TwistSolver
            {
                transform = leftForeArm,
                weight = 1,
                parentChildCrossfade = 0.5f
            };

            leftArmTwistRelaxer.ik = vrik;
            leftArmTwistRelaxer.twistSolvers = new[] { childTwistSolver, twistSolver };


            var rightForeArm = references.rightForearm;
            var rightForeArmChild = rightForeArm.transform.GetChild(0);

            if (!rightForeArmChild.TryGetComponent(out TwistRelaxer rightArmTwistRelaxer))
                rightArmTwistRelaxer = rightForeArmChild.gameObject.AddComponent<TwistRelaxer>();

            var rightForeArmTwistSolver = new TwistSolver
            {
                transform = rightForeArmChild,
                weight = 1,
                parentChildCrossfade = 0.5f
            };
            var rightArmTwistSolver = new TwistSolver
            {
                transform = rightForeArm,
                weight = 1,
                parentChildCrossfade = 0.5f
            };

            rightArmTwistRelaxer.ik = vrik;
            rightArmTwistRelaxer.twistSolvers = new[] { rightForeArmTwistSolver, rightArmTwistSolver };
        }

        private void SetupLegIkAndFGrounder(VRIK vrik)
        {
            //Create leg ik
            var grounder = new GameObject("Grounder");
            // A "Grounder" object is created under the VRIK root, with one child per leg, and each
            // child hosts a LimbIK over that leg's thigh, calf and foot.
            var leftLegGo = new GameObject("Left leg IK");
            var rightLegGo = new GameObject("Right leg IK");

            grounder.transform.SetParent(vrik.transform, false);
            leftLegGo.transform.SetParent(grounder.transform, false);
            rightLegGo.transform.SetParent(grounder.transform, false);


            var leftThigh = vrik.references.leftThigh;
            var leftCalf = vrik.references.leftCalf;
            var leftFoot = vrik.references.leftFoot;

            var leftLegIkComponent = leftLegGo.AddComponent<LimbIK>();
            leftLegIkComponent.fixTransforms = true;
            // The chain root is the _vrik field, which SetupIk assigned a moment earlier to the
            // same component as the vrik parameter.
            leftLegIkComponent.solver.SetChain(leftThigh,
                leftCalf,
                leftFoot,
                _vrik.transform);
            leftLegIkComponent.solver.goal = AvatarIKGoal.LeftFoot;
            leftLegIkComponent.solver.bendModifier = IKSolverLimb.BendModifier.Animation;
            leftLegIkComponent.solver.bendNormal = new Vector3(0.02729047f, -0.003537965f, 0.01378182f);

            var rightThigh = vrik.references.rightThigh;
            var rightCalf = vrik.references.rightCalf;
            var rightFoot = vrik.references.rightFoot;
            var rightLegIkComponent = rightLegGo.AddComponent<LimbIK>();
            rightLegIkComponent.fixTransforms = true;
            rightLegIkComponent.solver.SetChain(rightThigh,
                rightCalf,
                rightFoot,
                _vrik.transform);
            rightLegIkComponent.solver.goal = AvatarIKGoal.RightFoot;
            rightLegIkComponent.solver.bendModifier = IKSolverLimb.BendModifier.Animation;
            rightLegIkComponent.solver.bendNormal = new Vector3(0.02734545f, 0.003537846f, -0.01370747f);

            // The GrounderIK drives both leg LimbIKs and also moves the pelvis and character root,
            // with root rotation capped at 45 degrees.
            var grounderComponent = grounder.AddComponent<GrounderIK>();
            var groundingSolver = grounderComponent.solver;
            groundingSolver.layers = _grounderLayerMask;

            grounderComponent.legs = new IK[] { leftLegIkComponent, rightLegIkComponent };
            grounderComponent.pelvis = vrik.references.pelvis;
            grounderComponent.characterRoot = vrik.references.root;
            grounderComponent.rootRotationSpeed = 5f;
            grounderComponent.maxRootRotationAngle = 45f;

            // These are fixed grounding tuning values, applied once when each avatar is built.
            groundingSolver.maxStep = 0.8f;
            groundingSolver.heightOffset = 0f;
            groundingSolver.footSpeed = 2.5f;
            groundingSolver.footRadius = 0.15f;
            groundingSolver.prediction = 0.05f;
            groundingSolver.footRotationWeight = 1f;
            groundingSolver.footRotationSpeed = 7f;
            groundingSolver.maxFootRotationAngle = 45;
            groundingSolver.rotateSolver = false;
            groundingSolver.pelvisSpeed = 5f;
            groundingSolver.pelvisDamper = 0f;
            groundingSolver.rootSphereCastRadius = 0.1f;
            groundingSolver.overstepFallsDown = true;
            groundingSolver.quality = Grounding.Quality.Best;
        }

        private Transform MakeParentEmpty(Transform parent)
        {
            // The transform's local pose is reset to identity and every child is queued for
            // destruction. Unity's Destroy takes effect at the end of the frame, so the loop over
            // the children is not disturbed, and the same transform is returned.
            parent.localScale = Vector3.one;
            parent.localRotation = Quaternion.identity;
            parent.localPosition = Vector3.zero;
            foreach (Transform child in parent)
            {
                Destroy(child.gameObject);
            }

            return parent;
        }

        private void SetupPlayerAnimator(GameObject avatar)
        {
            //Create Animator
            _playerAnimator = avatar.TryGetComponent<Animator>(out var avatarAnimator)
                ? avatarAnimator
                : avatar.AddComponent<Animator>();
            
            _playerAnimator.runtimeAnimatorController = _playerAnimatorController; //Add player Animator
            _playerAnimator.applyRootMotion = true;
        }

        // Invoke In Local Visual Script
        public void EnableHandSolverIk(bool isEnable)
        {
            // This does nothing before SetupIk has run for a loaded avatar.
            if (_vrik == null) return;

            // The setting is all or nothing: weight 1 when enabled and 0 otherwise, for both
            // position and rotation on both arms.
            int value = isEnable ? 1 : 0;
            _vrik.solver.rightArm.positionWeight = value;
            _vrik.solver.rightArm.rotationWeight = value;

            _vrik.solver.leftArm.positionWeight = value;
            _vrik.solver.leftArm.rotationWeight = value;
        }
    }
}
