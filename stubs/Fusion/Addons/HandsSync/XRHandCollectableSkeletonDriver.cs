// Stand-in for Fusion hands-sync addon's XRHandCollectableSkeletonDriver: a local XR hand whose bones can be collected; without a headset it tracks nothing.
using System.Collections.Generic;
using UnityEngine;

namespace Fusion.Addons.HandsSync
{
    public class XRHandCollectableSkeletonDriver : MonoBehaviour, IBonesCollecter
    {
        public HandTrackingMode CurrentHandTrackingMode { get; set; } = HandTrackingMode.NotTracked;
        public Dictionary<HandSynchronizationBoneId, Pose> CurrentBonesPoses { get; } = new Dictionary<HandSynchronizationBoneId, Pose>();
        public Dictionary<HandSynchronizationBoneId, Quaternion> CurrentBoneRotations { get; } = new Dictionary<HandSynchronizationBoneId, Quaternion>();
    }
}
