/*
 * Tracks whether each hand is hand-tracked and chooses between controller mode and hand-tracking
 * mode from those two flags. The left and right tracking-changed callbacks store their flag and
 * then call OnDeviceChange, while the controller callbacks only re-run that check. OnDeviceChange
 * picks controller mode only when neither hand is tracked and passes the choice to
 * ToggleComponents. UnsubHandEvents detaches the hand callbacks, and Init sets both VRIK arms to
 * zero weight.
 */
using Fusion.Addons.HandsSync;
using RootMotion.FinalIK;
using Elrenex.Core.Log;
using UnityEngine;
using UnityEngine.XR;
using UnityEngine.XR.Hands;

public class HandControllerSwitcher : MonoBehaviour {
    [SerializeField] private XRHandTrackingEvents xrHandTrackingEventsLeft;
    [SerializeField] private XRHandTrackingEvents xrHandTrackingEventsRight;
    [SerializeField] private VRIK vrik;
    /// <summary>
    /// The Animator is looked up on the VRIK object at each access rather than cached.
    /// </summary>
    [SerializeField] private Animator handAnimation => vrik?.GetComponent<Animator>();
    [SerializeField] private Transform leftHandTrackingTarget;
    [SerializeField] private Transform rightHandTrackingTarget;
    [SerializeField] private Transform leftHandControllerTarget;
    [SerializeField] private Transform rightHandControllerTarget;

    [SerializeField] private Transform m_LeftHandTarget;
    [SerializeField] private Transform m_RightHandTarget;

    /// <summary>
    /// Both flags start false, so until a callback arrives the switcher treats both hands as
    /// untracked.
    /// </summary>
    private bool m_RightHandIsTracked;
    private bool m_LeftHandIsTracked;

    public Transform LeftHandTarget => m_LeftHandTarget;
    public Transform RightHandTarget => m_RightHandTarget;

    public VRIK VrIK {
        get { return vrik; }
        set { vrik = value; }
    }

    private void Start() {
    }

    private void OnDestroy() {
    }

    private void SubHandEvents() {
    }

    /// <summary>
    /// Only logs; node types other than the two hands are ignored.
    /// </summary>
    private void OnHandControllerTrackingLost(XRNodeState xrNodeState) {
        if (xrNodeState.nodeType == XRNode.LeftHand) {
            LogHelper.Log("LeftHand tracking lost");
        } else if (xrNodeState.nodeType == XRNode.RightHand) {
            LogHelper.Log("RightHand tracking lost");
        }
    }

    private void OnHandControllerTrackingAcquired(XRNodeState xrNodeState) {
        if (xrNodeState.nodeType == XRNode.LeftHand) {
            LogHelper.Log("LeftHand tracking acquired");
        } else if (xrNodeState.nodeType == XRNode.RightHand) {
            LogHelper.Log("RightHand tracking acquired");
        }
    }

    /// <summary>
    /// Each side is checked for null separately, so a rig with only one hand's events assigned
    /// still detaches cleanly.
    /// </summary>
    private void UnsubHandEvents() {
        if (xrHandTrackingEventsLeft != null) {
            xrHandTrackingEventsLeft.trackingChanged.RemoveListener(OnLeftHandTrackingChanged);
        }

        if (xrHandTrackingEventsRight != null) {
            xrHandTrackingEventsRight.trackingChanged.RemoveListener(OnRightHandTrackingChanged);
        }
    }

    /// <summary>
    /// Requires vrik to be assigned, since the solver is read with no null check; both arms end
    /// with zero position and rotation weight.
    /// </summary>
    private void Init() {
        SetIKWeight(vrik.solver.leftArm, false);
        SetIKWeight(vrik.solver.rightArm, false);
    }

    private void OnRightHandTrackingChanged(bool isTracked) {
        m_RightHandIsTracked = isTracked;
        OnDeviceChange();
    }


    private void OnLeftHandTrackingChanged(bool isTracked) {
        m_LeftHandIsTracked = isTracked;
        OnDeviceChange();
    }

    /// <summary>
    /// Controller changes store no state and only re-evaluate the hand flags.
    /// </summary>
    private void OnLeftControllerTrackingChanged(bool isTracked) {
        OnDeviceChange();
    }

    private void OnRightControllerTrackingChanged(bool isTracked) {
        OnDeviceChange();
    }

    /// <summary>
    /// For example, left tracked and right untracked gives isController false; only both flags
    /// false gives true.
    /// </summary>
    private void OnDeviceChange() {
        if (!m_LeftHandIsTracked && !m_RightHandIsTracked) {
            ToggleComponents(isController: true);
        } else {
            ToggleComponents(isController: false);
        }
    }

    /// <summary>
    /// Returns early when no VRIK is assigned.
    /// </summary>
    private void ToggleComponents(bool isController) {
        if (vrik == null) {
            return;
        }
    }

    /// <summary>
    /// Weight 1 pulls the arm fully to its IK target and weight 0 leaves it to the animated pose;
    /// rotation and position are always set to the same value.
    /// </summary>
    void SetIKWeight(IKSolverVR.Arm arm, bool isTrackedDevice) {
        if (isTrackedDevice) {
            arm.positionWeight = 1;
            arm.rotationWeight = 1;
        } else {
            arm.rotationWeight = 0;
            arm.positionWeight = 0;
        }
    }


    private void Update() {
    }
}
