/*
 * Extends the hand skeleton driver so a second set of avatar hand bones follows the tracked
 * joints. Given a hand bone, it uses a left or right table of name fragments to find one child
 * bone per joint ID and records each match. It then links each record to the base driver's joint
 * reference with the same ID, which becomes the record's root. After the base driver applies each
 * pose update, every linked bone takes its root's local rotation plus its offset. Calling
 * SetHandBoneRuntime again discards all records and rebuilds them.
 */
using System.Collections.Generic;
using Elrenex.Core.Log;
using UnityEngine;
using UnityEngine.XR.Hands;

public class TransformationMotionHandTracking : XRHandSkeletonDriver {
    /// <summary>
    /// The bone's name decides which table is used, so it has to contain "LeftHand" for a left
    /// hand.
    /// </summary>
    [SerializeField] protected Transform handBone;
    /// <summary>
    /// SetBoneReferences replaces this list, so any entries set in the inspector are lost once a
    /// hand bone is set.
    /// </summary>
    [SerializeField] private List<TransformationJointToTransformReference> transformationJointToTransformReferences;

    /// <summary>
    /// Values are name fragments matched with Contains against the bone's descendants, not full
    /// paths; each table has 26 entries, the palm plus five joints for each of five fingers.
    /// </summary>
    private static readonly Dictionary<XRHandJointID, string> JOINT_ID_BONE_PATH_MAP_LEFT =
        new Dictionary<XRHandJointID, string> {
            { XRHandJointID.Palm, "LeftPalm" },
            { XRHandJointID.ThumbMetacarpal, "LeftHandThumb1" },
            { XRHandJointID.ThumbProximal, "LeftHandThumb2" },
            { XRHandJointID.ThumbDistal, "LeftHandThumb3" },
            { XRHandJointID.ThumbTip, "LeftHandThumb4" },

            { XRHandJointID.IndexMetacarpal, "LeftHandIndex0" },
            { XRHandJointID.IndexProximal, "LeftHandIndex1" },
            { XRHandJointID.IndexIntermediate, "LeftHandIndex2" },
            { XRHandJointID.IndexDistal, "LeftHandIndex3" },
            { XRHandJointID.IndexTip, "LeftHandIndex4" },

            { XRHandJointID.MiddleMetacarpal, "LeftHandMiddle0" },
            { XRHandJointID.MiddleProximal, "LeftHandMiddle1" },
            { XRHandJointID.MiddleIntermediate, "LeftHandMiddle2" },
            { XRHandJointID.MiddleDistal, "LeftHandMiddle3" },
            { XRHandJointID.MiddleTip, "LeftHandMiddle4" },

            { XRHandJointID.RingMetacarpal, "LeftHandRing0" },
            { XRHandJointID.RingProximal, "LeftHandRing1" },
            { XRHandJointID.RingIntermediate, "LeftHandRing2" },
            { XRHandJointID.RingDistal, "LeftHandRing3" },
            { XRHandJointID.RingTip, "LeftHandRing4" },

            { XRHandJointID.LittleMetacarpal, "LeftHandPinky0" },
            { XRHandJointID.LittleProximal, "LeftHandPinky1" },
            { XRHandJointID.LittleIntermediate, "LeftHandPinky2" },
            { XRHandJointID.LittleDistal, "LeftHandPinky3" },
            { XRHandJointID.LittleTip, "LeftHandPinky4" },
        };

    /// <summary>
    /// Used for any hand bone whose name lacks "LeftHand".
    /// </summary>
    private static readonly Dictionary<XRHandJointID, string> JOINT_ID_BONE_PATH_MAP_RIGHT =
        new Dictionary<XRHandJointID, string>() {
            { XRHandJointID.Palm, "RightPalm" },
            { XRHandJointID.ThumbMetacarpal, "RightHandThumb1" },
            { XRHandJointID.ThumbProximal, "RightHandThumb2" },
            { XRHandJointID.ThumbDistal, "RightHandThumb3" },
            { XRHandJointID.ThumbTip, "RightHandThumb4" },

            { XRHandJointID.IndexMetacarpal, "RightHandIndex0" },
            { XRHandJointID.IndexProximal, "RightHandIndex1" },
            { XRHandJointID.IndexIntermediate, "RightHandIndex2" },
            { XRHandJointID.IndexDistal, "RightHandIndex3" },
            { XRHandJointID.IndexTip, "RightHandIndex4" },

            { XRHandJointID.MiddleMetacarpal, "RightHandMiddle0" },
            { XRHandJointID.MiddleProximal, "RightHandMiddle1" },
            { XRHandJointID.MiddleIntermediate, "RightHandMiddle2" },
            { XRHandJointID.MiddleDistal, "RightHandMiddle3" },
            { XRHandJointID.MiddleTip, "RightHandMiddle4" },

            { XRHandJointID.RingMetacarpal, "RightHandRing0" },
            { XRHandJointID.RingProximal, "RightHandRing1" },
            { XRHandJointID.RingIntermediate, "RightHandRing2" },
            { XRHandJointID.RingDistal, "RightHandRing3" },
            { XRHandJointID.RingTip, "RightHandRing4" },

            { XRHandJointID.LittleMetacarpal, "RightHandPinky0" },
            { XRHandJointID.LittleProximal, "RightHandPinky1" },
            { XRHandJointID.LittleIntermediate, "RightHandPinky2" },
            { XRHandJointID.LittleDistal, "RightHandPinky3" },
            { XRHandJointID.LittleTip, "RightHandPinky4" },
        };

    /// <summary>
    /// Setup runs here only when a bone was assigned in the inspector; otherwise SetHandBoneRuntime
    /// has to be called before any records exist.
    /// </summary>
    public void Start() {
        if (handBone != null) {
            SetHandBoneRuntime(handBone);
        }
    }

    public void SetHandBoneRuntime(Transform handBoneRuntime) {
        handBone = handBoneRuntime;
        SetBoneReferences();
    }

    /// <summary>
    /// Needs the base driver's jointTransformReferences; if that is null, the error is logged and
    /// no roots are linked.
    /// </summary>
    private void SetRootTransform() {
        if (jointTransformReferences == null) {
            LogHelper.LogError("jointTransformReferences is not set");
            return;
        }

        foreach (var jointToTransformReferenceRoot in jointTransformReferences) {
            // Find returns the first record with a matching ID, or null when none was built, for
            // example because the bone was not found; the null-conditional then skips that ID.
            var jointToTransformReference = transformationJointToTransformReferences.Find(
                jointToTransformReference => jointToTransformReference.m_XRHandJointID ==
                                             jointToTransformReferenceRoot.xrHandJointID);
            if (jointToTransformReference?.jointTransform) {
                jointToTransformReference.transformRoot = jointToTransformReferenceRoot.jointTransform;
            }
        }
    }

    /// <summary>
    /// The base pass runs first so the root transforms already hold this update's tracked poses
    /// when their rotations are copied.
    /// </summary>
    protected override void ApplyUpdatedTransformPoses() {
        base.ApplyUpdatedTransformPoses();
        if (transformationJointToTransformReferences.Count > 0) {
            foreach (var transformationJointToTransformReference in transformationJointToTransformReferences) {
                transformationJointToTransformReference.UpdateTransformRootToJointTransform();
            }
        }
    }

    private void SetBoneReferences() {
        if (handBone == null) {
            LogHelper.LogError("Hand bone is not assigned.");
            return;
        }

        // For example, a bone named "Avatar_LeftHand" picks the left table, while "RightHand" or
        // any name without "LeftHand" picks the right one.
        var jointMap = handBone.name.Contains("LeftHand")
            ? JOINT_ID_BONE_PATH_MAP_LEFT
            : JOINT_ID_BONE_PATH_MAP_RIGHT;

        // A fresh list drops earlier records along with their linked roots, so SetRootTransform
        // must run again, as it does at the end.
        transformationJointToTransformReferences = new List<TransformationJointToTransformReference>();

        foreach (var kvp in jointMap) {
            Transform jointTransform = FindChildrenWithName(handBone.gameObject, kvp.Value);
            // A missing joint is logged and skipped, so the list may hold fewer than 26 records,
            // and those joints never follow tracking.
            if (jointTransform == null) {
                LogHelper.LogWarning("Joint transform not found: " + kvp.Value);
                continue;
            }

            var newRef = new TransformationJointToTransformReference {
                m_XRHandJointID = kvp.Key,
                jointTransform = jointTransform,
            };
            transformationJointToTransformReferences.Add(newRef);
        }

        // Linking runs last because it searches the list built above.
        SetRootTransform();
    }


    /// <summary>
    /// Searches the parent and its active descendants in GetComponentsInChildren order and returns
    /// the first whose name contains the keyword, or null when none does.
    /// </summary>
    private Transform FindChildrenWithName(GameObject parent, string keyword) {
        Transform[] allChildren = parent.GetComponentsInChildren<Transform>();

        foreach (Transform child in allChildren) {
            if (child.name.Contains(keyword)) {
                return child;
            }
        }

        return null;
    }
}
