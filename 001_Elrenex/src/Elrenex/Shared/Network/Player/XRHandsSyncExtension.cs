/*
 * Translates XR Hands joint identifiers into the bone identifiers used by the Fusion hands-sync
 * addon, so tracked joint data can be keyed for synchronization. The mapping is a single switch in
 * which the wrist, the palm and each listed finger joint get one bone id. Every other input yields
 * Invalid, which callers need to treat as a joint with no synchronized bone.
 */
using Fusion.Addons.HandsSync;
using UnityEngine.XR.Hands;

namespace Elrenex.Shared.Network.Player
{
    public static class XRHandsSyncExtension
    {
        /// <summary>
        /// Extension on XRHandJointID; for example,
        /// XRHandJointID.IndexIntermediate.AsHandSynchronizationBoneId() returns Hand_Index2.
        /// </summary>
        public static HandSynchronizationBoneId AsHandSynchronizationBoneId(this XRHandJointID jointId)
        {
            // Starts as Invalid, so any id not matched below, such as an out-of-range cast enum
            // value, returns Invalid rather than a real bone.
            var result = HandSynchronizationBoneId.Invalid;
            switch (jointId)
            {
                // Wrist maps to the wrist root bone and Palm to its own Palm bone; both sit
                // outside the numbered finger chains.
                case XRHandJointID.Wrist:
                    result = HandSynchronizationBoneId.Hand_WristRoot;
                    break;
                case XRHandJointID.Palm:
                    result = HandSynchronizationBoneId.Hand_Palm;
                    break;
                // Bone numbers follow the joint order from the knuckle: Metacarpal is 0, Proximal
                // 1, Intermediate 2 and Distal 3. The thumb has no Intermediate case, so its
                // Distal joint maps to Thumb2 rather than 3.
                case XRHandJointID.ThumbMetacarpal:
                    result = HandSynchronizationBoneId.Hand_Thumb0;
                    break;
                case XRHandJointID.ThumbProximal:
                    result = HandSynchronizationBoneId.Hand_Thumb1;
                    break;
                case XRHandJointID.ThumbDistal:
                    result = HandSynchronizationBoneId.Hand_Thumb2;
                    break;
                // Tip joints map to a dedicated Tip bone instead of a further number.
                case XRHandJointID.ThumbTip:
                    result = HandSynchronizationBoneId.Hand_ThumbTip;
                    break;
                case XRHandJointID.IndexMetacarpal:
                    result = HandSynchronizationBoneId.Hand_Index0;
                    break;
                case XRHandJointID.IndexProximal:
                    result = HandSynchronizationBoneId.Hand_Index1;
                    break;
                case XRHandJointID.IndexIntermediate:
                    result = HandSynchronizationBoneId.Hand_Index2;
                    break;
                case XRHandJointID.IndexDistal:
                    result = HandSynchronizationBoneId.Hand_Index3;
                    break;
                case XRHandJointID.IndexTip:
                    result = HandSynchronizationBoneId.Hand_IndexTip;
                    break;
                case XRHandJointID.MiddleMetacarpal:
                    result = HandSynchronizationBoneId.Hand_Middle0;
                    break;
                case XRHandJointID.MiddleProximal:
                    result = HandSynchronizationBoneId.Hand_Middle1;
                    break;
                case XRHandJointID.MiddleIntermediate:
                    result = HandSynchronizationBoneId.Hand_Middle2;
                    break;
                case XRHandJointID.MiddleDistal:
                    result = HandSynchronizationBoneId.Hand_Middle3;
                    break;
                case XRHandJointID.MiddleTip:
                    result = HandSynchronizationBoneId.Hand_MiddleTip;
                    break;
                case XRHandJointID.RingMetacarpal:
                    result = HandSynchronizationBoneId.Hand_Ring0;
                    break;
                case XRHandJointID.RingProximal:
                    result = HandSynchronizationBoneId.Hand_Ring1;
                    break;
                case XRHandJointID.RingIntermediate:
                    result = HandSynchronizationBoneId.Hand_Ring2;
                    break;
                case XRHandJointID.RingDistal:
                    result = HandSynchronizationBoneId.Hand_Ring3;
                    break;
                case XRHandJointID.RingTip:
                    result = HandSynchronizationBoneId.Hand_RingTip;
                    break;
                // Little finger joints map to the Pinky bones.
                case XRHandJointID.LittleMetacarpal:
                    result = HandSynchronizationBoneId.Hand_Pinky0;
                    break;
                case XRHandJointID.LittleProximal:
                    result = HandSynchronizationBoneId.Hand_Pinky1;
                    break;
                case XRHandJointID.LittleIntermediate:
                    result = HandSynchronizationBoneId.Hand_Pinky2;
                    break;
                case XRHandJointID.LittleDistal:
                    result = HandSynchronizationBoneId.Hand_Pinky3;
                    break;
                case XRHandJointID.LittleTip:
                    result = HandSynchronizationBoneId.Hand_PinkyTip;
                    break;
                // Unlisted ids leave result at Invalid, and no exception is thrown.
                default:
                    break;
            }
            return result;
        }
    }
}
