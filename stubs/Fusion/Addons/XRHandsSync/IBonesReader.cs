// Stand-in for Fusion XRHandsSync addon's IBonesReader: applies synced bone poses to a hand.
using System.Collections.Generic;
using Fusion.Addons.HandsSync;
using UnityEngine;

namespace Fusion.Addons.XRHandsSync
{
    public interface IBonesReader
    {
        void ApplyPoses(Dictionary<HandSynchronizationBoneId, Pose> posesByboneId);
    }
}
