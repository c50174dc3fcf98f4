/*
 * Serializable hand-sync data: a bone id paired with its pose, plus the modes for compressing a
 * bone's axis values, from one hardcoded value up to a full quaternion.
 */
using System;
using UnityEngine;

namespace Fusion.Addons.HandsSync
{
    [Serializable]
    public struct BonePose
    {
        public HandSynchronizationBoneId boneId;
        public Pose pose;
    }
    
    public enum BoneAxisCompressionMode
    {
        HardcodedValue,
        X,
        Y,
        Z,
        XY,
        YZ,
        XZ,
        XYLowPrecision,
        YZLowPrecision,
        XZLowResolution,
        XYZ,
        Quaternion,
        FollowAnotherBone,
    }
}
