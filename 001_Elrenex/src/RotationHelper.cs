/*
 * Disables the listed rotation limits and applies them by hand after each VRIK solver update, so
 * they constrain the solved pose.
 */
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.XR;

public class RotationHelper : MonoBehaviour {
    public VRIK ik;
    public RotationLimit[] rotationLimits;

    void Start() {
        foreach (RotationLimit rl in rotationLimits) rl.enabled = false;
        ik.solver.OnPostUpdate += AfterVRIK;
    }

    void AfterVRIK() {
        foreach (RotationLimit rl in rotationLimits) rl.Apply();
    }
}
