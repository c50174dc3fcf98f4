/*
 * Samples the head and hand poses for one frame. Get first moves every XR input subsystem whose
 * origin is not Floor to Floor. It then reads the head from XRI input actions. Each hand comes
 * from the hardware finger-tracking target when that mode is active, otherwise from XRI actions.
 * Any part whose XR device is invalid keeps its default value.
 */
using System.Collections.Generic;
using Fusion.Addons.HandsSync;
using UnityEngine;
using UnityEngine.XR;

public partial struct XRPose
{
    /// <summary>
    /// One static list, created in the static constructor and filled by GetInstances on each check.
    /// </summary>
    private static readonly List<XRInputSubsystem> _inputSubsystems;

    public Vector3 HeadPosition;
    public Quaternion HeadRotation;
    public Vector3 LeftHandPosition;
    public Quaternion LeftHandRotation;
    public Vector3 RightHandPosition;
    public Quaternion RightHandRotation;

    static XRPose()
    {
        _inputSubsystems = new List<XRInputSubsystem>();
    }

    public static void CheckTrackingOriginMode()
    {
        SubsystemManager.GetInstances(_inputSubsystems);
        for (int i = 0, count = _inputSubsystems.Count; i < count; i++)
        {
            XRInputSubsystem subsystem = _inputSubsystems[i];
            // Only subsystems not already on Floor get a set request, so ones already on Floor are
            // left untouched.
            if (subsystem != null && subsystem.GetTrackingOriginMode() != TrackingOriginModeFlags.Floor)
            {
                subsystem.TrySetTrackingOriginMode(TrackingOriginModeFlags.Floor);
            }
        }
    }

    public static XRPose Get(XRIPlayerActionProfiles actionProfiles)
    {
        // The origin check runs on every Get, before any value is read.
        CheckTrackingOriginMode();
        // Parts whose device is invalid stay at default. That means a zero position and an
        // all-zero Quaternion, which is not identity.
        XRPose pose = default;
        InputDevice headDevice = InputDevices.GetDeviceAtXRNode(XRNode.Head);
        InputDevice leftHandDevice = InputDevices.GetDeviceAtXRNode(XRNode.LeftHand);
        InputDevice rightHandDevice = InputDevices.GetDeviceAtXRNode(XRNode.RightHand);
        // The instance may be null. The ?. comparisons below then compare null with
        // FingerTracking, which is false, so the hand falls back to XRI actions.
        HardwareComponentReferences hardware = HardwareComponentReferences.Instance;

        if (headDevice.isValid)
        {
            pose.HeadPosition = actionProfiles.XRIHeadPosition.action.ReadValue<Vector3>();
            pose.HeadRotation = actionProfiles.XRIHeadRotation.action.ReadValue<Quaternion>();
        }

        if (leftHandDevice.isValid)
        {
            if (hardware?.LeftHandTrackingMode == HandTrackingMode.FingerTracking)
            {
                // Transform.position and rotation give the target's world-space values. The else
                // branch takes whatever the bound actions supply.
                pose.LeftHandPosition = hardware.HandLeftTarget.position;
                pose.LeftHandRotation = hardware.HandLeftTarget.rotation;
            }
            else
            {
                pose.LeftHandPosition = actionProfiles.XRILeftHandPosition.action.ReadValue<Vector3>();
                pose.LeftHandRotation = actionProfiles.XRILeftHandRotation.action.ReadValue<Quaternion>();
            }
        }

        if (rightHandDevice.isValid)
        {
            // Same choice as the left hand, using the right-hand tracking mode and target.
            if (hardware?.RightHandTrackingMode == HandTrackingMode.FingerTracking)
            {
                pose.RightHandPosition = hardware.HandRightTarget.position;
                pose.RightHandRotation = hardware.HandRightTarget.rotation;
            }
            else
            {
                pose.RightHandPosition = actionProfiles.XRIRightHandPosition.action.ReadValue<Vector3>();
                pose.RightHandRotation = actionProfiles.XRIRightHandRotation.action.ReadValue<Quaternion>();
            }
        }

        return pose;
    }
}
