// Stand-in for Fusion HandsSync addon's IBonesCollecter: a local hand's tracking mode and bone poses.
using System.Collections.Generic;
using UnityEngine;

namespace Fusion.Addons.HandsSync
{
    public interface IBonesCollecter
    {
        HandTrackingMode CurrentHandTrackingMode { get; }
        Dictionary<HandSynchronizationBoneId, Pose> CurrentBonesPoses { get; }
        Dictionary<HandSynchronizationBoneId, Quaternion> CurrentBoneRotations { get; }
    }
}
