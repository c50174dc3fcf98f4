/*
 * Drives the local hand model's animator from the hardware rig every LateUpdate. Awake caches the
 * rig, LocalHardwareHand picks the left or right hardware hand by side, and that hand's grip and
 * trigger values become side-specific animator floats.
 */
using Fusion.XR.Shared.Rig;
using Elrenex.Shared.Network.Player;
using UnityEngine;

public class LocalHand : MonoBehaviour
{
    private static readonly int leftHandGripHash = Animator.StringToHash("L_Hand_Grip");
    private static readonly int rightHandGripHash = Animator.StringToHash("R_Hand_Grip");
    private static readonly int leftHandTriggerHash = Animator.StringToHash("L_Hand_Trigger");
    private static readonly int rightHandTriggerHash = Animator.StringToHash("R_Hand_Trigger");
    [SerializeField] private Animator animator;
    public RigPart side;
    /// <summary>
    /// Any side other than LeftController resolves to the right hand. The result is null while no
    /// rig is cached.
    /// </summary>
    public HardwareHand LocalHardwareHand => side == RigPart.LeftController ? hardwareRig?.leftHand : hardwareRig?.rightHand;
    private HardwareRig hardwareRig;
    public const int EXECUTION_ORDER = 120;
    
    private void Awake()
    {
        // Requires HardwareComponentReferences.Instance to exist before this Awake runs.
        hardwareRig = HardwareComponentReferences.Instance.HardwareRig;
    }

    private void LateUpdate()
    {
        UpdateRepresentationWithLocalHardwareState();
    }
    
    private void UpdateRepresentationWithLocalHardwareState()
    {
        if (LocalHardwareHand != null)
        {
            // Grip is scaled by 0.1, so a full grip of 1 writes 0.1. Trigger is written unscaled.
            animator.SetFloat(side == RigPart.LeftController ? leftHandGripHash : rightHandGripHash, LocalHardwareHand.xrControllerCommand.gripValue * .1f);
            animator.SetFloat(side == RigPart.LeftController ? leftHandTriggerHash : rightHandTriggerHash, LocalHardwareHand.xrControllerCommand.triggerValue);
        }
    }
}
