/*
 * Drives a networked hand's grip and trigger animation from XR controller commands. Each network
 * tick fills the networked XRControllerCommand from the local hardware hand on the input
 * authority, then from the polled XRInput side matching this hand on the state authority. Render
 * feeds the animator from the hardware hand for the local player and from the networked command
 * for others. The parent NetworkRig, found in Awake, supplies the authority checks and hardware
 * rig.
 */
using Fusion;
using Fusion.XR.Shared.Rig;
using Elrenex.Shared.Network.Player.Input;
using UnityEngine;

namespace Elrenex.Shared.Network.Player
{
    /// <summary>
    /// Unity runs these callbacks after behaviours with a lower order, such as NetworkRig at 100.
    /// </summary>
    [DefaultExecutionOrder(NetworkHand.EXECUTION_ORDER)]
    public class NetworkHand : NetworkBehaviour
    {

        public const int EXECUTION_ORDER = 110;

        [Networked]
        public XRControllerCommand XRControllerCommand { get; set; }

        public RigPart side;
        private NetworkRig rig;

        [SerializeField] private Animator animator;

        private static readonly int leftHandGripHash = Animator.StringToHash("L_Hand_Grip");
        private static readonly int rightHandGripHash = Animator.StringToHash("R_Hand_Grip");
        private static readonly int leftHandTriggerHash = Animator.StringToHash("L_Hand_Trigger");
        private static readonly int rightHandTriggerHash = Animator.StringToHash("R_Hand_Trigger");

        public bool IsLocalNetworkRig => rig.IsLocalNetworkRig;
        public bool IsStateNetworkRig => rig.IsStateNetworkRig;
        /// <summary>
        /// Null on any rig without input authority, and also when the parent rig has no hardware
        /// rig, so each caller checks before reading it.
        /// </summary>
        public HardwareHand LocalHardwareHand => IsLocalNetworkRig ? (side == RigPart.LeftController ? rig?.hardwareRig?.leftHand : rig?.hardwareRig?.rightHand) : null;
        

        private void Awake()
        {
            rig = GetComponentInParent<NetworkRig>();
        }

        public override void Spawned()
        {
            base.Spawned();
        }

        public override void FixedUpdateNetwork()
        {
            if (IsLocalNetworkRig && LocalHardwareHand != null)
            {
                XRControllerCommand = LocalHardwareHand.xrControllerCommand;
            }

            // On the state authority with input available, this replaces the hardware value
            // written above, so a peer holding both authorities keeps the polled input.
            if (GetInput(out XRInput data) && IsStateNetworkRig)
            {
                XRControllerCommand = side == RigPart.LeftController ? data.leftControllerCommand : data.rightControllerCommand;
            }
        }

        public override void Render()
        {
            base.Render();

            if (animator == null) return;

            if (IsLocalNetworkRig)
            {
                UpdateRepresentationWithLocalHardwareState();
            }
            else
            {
                UpdateHandRepresentationWithNetworkState();
            }
        }

        private void UpdateHandRepresentationWithNetworkState()
        {
            // Apply visuals
            animator.SetFloat(side == RigPart.LeftController ? leftHandGripHash : rightHandGripHash, XRControllerCommand.gripValue * 0.1f);
            animator.SetFloat(side == RigPart.LeftController ? leftHandTriggerHash : rightHandTriggerHash, XRControllerCommand.triggerValue);
        }

        private void UpdateRepresentationWithLocalHardwareState()
        {
            if (LocalHardwareHand != null)
            {
                // Grip is scaled by 0.1 before reaching the animator, as in the network path, so a
                // grip of 1 sets the parameter to 0.1.
                animator.SetFloat(side == RigPart.LeftController ? leftHandGripHash : rightHandGripHash, LocalHardwareHand.xrControllerCommand.gripValue * 0.1f);
                animator.SetFloat(side == RigPart.LeftController ? leftHandTriggerHash : rightHandTriggerHash, LocalHardwareHand.xrControllerCommand.triggerValue);
            }
        }
    }
}
