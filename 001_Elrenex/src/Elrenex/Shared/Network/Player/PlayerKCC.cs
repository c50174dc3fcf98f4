/*
 * Runs a networked player's KCC capsule from replicated head and hand poses. On each simulation
 * tick, input received on this peer is stored in a networked property. The capsule height,
 * horizontal position, move direction and look rotation come from that data. The head and both
 * grabbers are then placed from the stored values on every tick, with or without input. On the
 * input-authority client, Render overrides the head with the local device pose.
 */
using Fusion;
using Fusion.Addons.KCC;
using RootMotion.FinalIK;
using Elrenex.Core.SceneLoader;
using Elrenex.Features.Client.XR;
using Elrenex.Features.Client.XR.Input;
using Elrenex.Shared.Network.Player.HandInteraction;
using Elrenex.Shared.Network.Player.Ik;
using UnityEngine;

namespace Elrenex.Shared.Network.Player
{
    [DefaultExecutionOrder(0)]
    public class PlayerKCC : NetworkBehaviour
    {
        [SerializeField] KCC kcc;
        [SerializeField] private PlayerAvatarIkMaker ikMaker;
        [SerializeField] PlayerRootTransformSetter _playerRootTransformSetter;
        public Transform Head;
        public Grabber LeftGrabber;
        public Grabber RightGrabber;
        private XrPoseDeviceManager poseManager;

        [Networked] private InputData inputDataNetwork { get; set; }


        public override void Spawned()
        {
            kcc.InvokeOnSpawn(OnKCCSpawned);
            // Marks the object as simulated on this peer, so FixedUpdateNetwork also runs where
            // there is no input and the head and grabber placement follows the replicated data.
            Runner.SetIsSimulated(Object, true);
            ikMaker.OnIKSetupCompleted += OnIKSetupCompleted;

            // Looked up once; Render reads it on the input-authority client.
            poseManager =  FindObjectOfType<XrPoseDeviceManager>();
        }

        private void OnKCCSpawned(KCC goKcc)
        {
            goKcc.Collider.tag = "Player";
        }

        private void OnIKSetupCompleted(VRIK vrIK)
        {
            LeftGrabber.SetVisual(vrIK.solver.leftArm.target);
            RightGrabber.SetVisual(vrIK.solver.rightArm.target);
        }

        public override void FixedUpdateNetwork()
        {
            // Until the download finishes, the state authority pins the capsule to the spawn
            // position each tick.
            if (!_playerRootTransformSetter.IsDownloadFinished)
            {
                if (HasStateAuthority)
                    kcc.SetPosition(_playerRootTransformSetter.SpawnedPositon);
            }
            if (GetInput(out InputData inputData))
            {
                inputDataNetwork = inputData;
                // The capsule height is the head's height in the KCC's local space, and the
                // external delta pulls the capsule under the head using the OnlyXZ offset.
                kcc.SetHeight(kcc.transform.InverseTransformPoint(inputDataNetwork.HeadPosition).y);
                kcc.SetExternalDelta((inputDataNetwork.HeadPosition - kcc.transform.position).OnlyXZ());
                // Move input is mapped to the head's frame, so (0,1) moves along the head's
                // forward direction.
                kcc.SetInputDirection(inputData.HeadRotation * new Vector3(inputData.MoveDirection.x, 0f, inputData.MoveDirection.y));
                kcc.AddLookRotation(inputData.LookRotationDelta);
            }

            Head.SetPositionAndRotation(inputDataNetwork.HeadPosition, inputDataNetwork.HeadRotation);

            LeftGrabber.SetPositionAndRotationTarget(inputDataNetwork.LeftHandPosition, inputDataNetwork.LeftHandRotation);
            RightGrabber.SetPositionAndRotationTarget(inputDataNetwork.RightHandPosition, inputDataNetwork.RightHandRotation);
        }

        public override void Render()
        {
            // Only for the local player and not while a scene loads, so the local head follows the
            // device without waiting for a tick.
            if (HasInputAuthority && !ClientSceneLoader.IsLoading)
            {
                Head.SetPositionAndRotation(poseManager.Head.position, poseManager.Head.rotation);
            }
        }
    }
}
