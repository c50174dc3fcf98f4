/*
 * Keeps a player root and a tracking rig lined up with the KCC on each render frame. The root is
 * moved by the KCC's velocity and takes the KCC's height and rotation. The root is then shifted
 * onto the head's horizontal offset while the rig moves the opposite way. On the input-authority
 * client, the XR pose manager and the rig input transform are then made to follow. ResetPosition
 * teleports the root and the KCC together.
 */
using Fusion;
using Fusion.Addons.KCC;
using Elrenex.Core.SceneLoader;
using Elrenex.Features.Client.XR;
using Elrenex.Features.Client.XR.Input;
using UnityEngine;

namespace Elrenex.Shared.Network.Player
{
    [DefaultExecutionOrder(3)]
    public class PlayerKCCOffset : NetworkBehaviour
    {
        [SerializeField] Transform player;
        [SerializeField] Transform rig;
        [SerializeField] Transform head;
        [SerializeField] KCC kcc;
        [SerializeField] private PlayerRootTransformSetter _playerRootTransformSetter;
        private XrPoseDeviceManager poseManager;
        Transform rigInput;


        public override void Spawned()
        {
            // Only the input-authority client resolves the pose manager and rig input; if no
            // manager exists, both stay null.
            if (HasInputAuthority)
            {
                poseManager = FindObjectOfType<XrPoseDeviceManager>();
                if (poseManager == null)
                {
                    return;
                }
                rigInput = poseManager.GetComponentInChildren<XRInput>().transform;
            }

            
        }


        public override void Render()
        {
            // Integrates the KCC's combined velocity over the frame into X and Z, while Y is
            // copied straight from the KCC transform.
            Vector3 velocity = (kcc.Data.DynamicVelocity + kcc.Data.KinematicVelocity) * Time.deltaTime;
            player.position = new Vector3((player.position.x + velocity.x), kcc.transform.position.y, (player.position.z + velocity.z));

            // For example, with the head at x=1 and the root at x=0, the root moves to x=1 and the
            // rig to x=-1 relative to where it was.
            Vector3 offset = (head.position - player.position).OnlyXZ();
            player.position += offset;
            rig.position -= offset;

            player.rotation = kcc.transform.rotation;

            if (HasInputAuthority)
            {
                // While loading, the XR transforms are left alone, even though the root and rig
                // above have already moved.
                if (ClientSceneLoader.IsLoading)
                {
                    return;
                }

                poseManager.transform.position = player.position;
                rigInput.position = rig.position;

                poseManager.transform.rotation = player.rotation;
            }
        }

        public void ResetPosition(Vector3 position)
        {
            player.position = position;
            // Moves the KCC as well, so the next Render does not pull the root back toward the old
            // capsule position.
            kcc.SetPosition(position);
            if (HasInputAuthority)
            {
                poseManager.transform.position = position;
            }
        }

    }
}
