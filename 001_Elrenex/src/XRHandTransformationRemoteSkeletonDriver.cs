/*
 * Poses remote hand joint transforms from synchronized bone poses and keeps a second set of bones
 * following the base driver's joints. The base driver's jointTransformReferences must already
 * exist when the references are built, because they are paired right away. The pose array is
 * allocated in OnEnable before ApplyPoses fills it. ApplyPoses and LateUpdate then work on their
 * own: ApplyPoses writes the local poses, and LateUpdate copies joint transforms into the paired
 * bones while finger tracking is reported.
 */
using Fusion.Addons.HandsSync;
using Fusion.Addons.XRHandsSync;

using Elrenex.Core.Log;
using Elrenex.Shared.Network.Player;

using System;
using System.Collections.Generic;

using Unity.Collections;
using UnityEngine;
using UnityEngine.XR.Hands;


/// <summary>
/// 
/// XRHandTransformationRemoteSkeletonDriver drives a hand skeleton that is a hierarchy of joint transforms.
/// 
/// The driver assumes that it has a hand root bone assigned.
/// Starting from that bone it looks up each joint by name, using JOINT_ID_BONE_PATH_MAP_LEFT or JOINT_ID_BONE_PATH_MAP_RIGHT,
/// and builds the list of TransformationJointToTransformReference.
/// Each of these references gets as its transform root the joint transform of the matching joint of the base driver.
/// Received poses are applied in ApplyPoses through ApplyUpdatedTransformPoses.
/// In LateUpdate, while finger tracking is active, each TransformationJointToTransformReference
/// updates its transform root to its joint transform.
/// </summary>
public class XRHandTransformationRemoteSkeletonDriver : XRHandSkeletonDriver, IBonesReader
{   
    /// <summary>
    /// The search for joint names starts at this transform, and its own name also picks the left or
    /// right map.
    /// </summary>
    [SerializeField]
    protected Transform handBone;
    /// <summary>
    /// Both are cached in Start and read only in LateUpdate. Either may be absent, and the
    /// null-conditional checks there then count it as not finger tracking.
    /// </summary>
    private NetworkBonesStateSync networkBonesStateSync;
    private BonesStateSync localBonesStateSync;

    // LIST OF TransformationJointToTransformReference
    [SerializeField]
    List<TransformationJointToTransformReference> transformationJointToTransformReferences;


    /// <summary>
    /// FindChildrenWithName matches these names as substrings, so each entry binds to the first
    /// transform whose name contains it. For example, LeftHandIndex1 would also match a name such
    /// as LeftHandIndex10.
    /// </summary>
    private static readonly Dictionary<XRHandJointID, string> JOINT_ID_BONE_PATH_MAP_LEFT = new()
    {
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
        { XRHandJointID.LittleTip, "LeftHandPinky4" }
    };

    private static readonly Dictionary<XRHandJointID, string> JOINT_ID_BONE_PATH_MAP_RIGHT = new()
    {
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
        { XRHandJointID.LittleTip, "RightHandPinky4" }
    };


    [Header(("Debug"))]
    public bool debugAppliedPoses = false;
    /// <summary>
    /// Holds a copy of the last poses written by ApplyPoses and is filled only while
    /// debugAppliedPoses is on. It is reallocated whenever its length differs from the joint count.
    /// </summary>
    public Pose[] appliedPoses;

    public void Start()
    {
        // Cache components at startup
        networkBonesStateSync = GetComponent<NetworkBonesStateSync>();
        localBonesStateSync = GetComponent<BonesStateSync>();

        // With no hand bone assigned in the inspector, the references are built only when
        // SetHandBoneRuntime is called later.
        if (handBone != null)
        {
            SetHandBoneRuntime(handBone);    
        }
    }

    /// <summary>
    /// Allocates one zero-filled pose slot per joint index below EndMarker. ApplyPoses walks
    /// exactly this length, so joint indices and array slots stay aligned.
    /// </summary>
    protected override void OnEnable()
    {
        // Used to have that nativeArray built for the poses.
        m_JointLocalPoses = new NativeArray<Pose>(
    XRHandJointIDUtility.ToIndex(XRHandJointID.EndMarker), Allocator.Persistent
    , NativeArrayOptions.ClearMemory);
    }

    /// <summary>
    /// Each call throws away the whole reference list and rebuilds it for the new bone.
    /// </summary>
    public void SetHandBoneRuntime(Transform handBoneRuntime)
    {
        handBone = handBoneRuntime;
        SetBoneReferences();
    }


    private void SetRootTransform()
    {
        if (jointTransformReferences == null)
        {
            LogHelper.LogError("jointTransformReferences is not set");
            return;
        }

        foreach (JointToTransformReference jointToTransformReferenceRoot in jointTransformReferences)
        {
            // Find returns null when this hand has no reference for that joint, for example when
            // its name was not found in SetBoneReferences. The null-conditional check below then
            // skips it.
            var jointToTransformReference = transformationJointToTransformReferences.Find(
                jointToTransformReference =>
                        jointToTransformReference.m_XRHandJointID ==
                        jointToTransformReferenceRoot.xrHandJointID);

            if (jointToTransformReference?.jointTransform)
            {
                jointToTransformReference.transformRoot = jointToTransformReferenceRoot.jointTransform;
            }
        }
    }
    protected override void ApplyUpdatedTransformPoses()
    {
        base.ApplyUpdatedTransformPoses();

    }

    private void SetBoneReferences()
    {
        if (handBone == null)
        {
            LogHelper.LogError("Hand bone is not assigned.");
            return;
        }

        // Any name without LeftHand selects the right map; for example, a bone named Hand gets
        // right-hand joint names.
        bool isLeft = handBone.name.Contains("LeftHand");
        var boneMap = isLeft ? JOINT_ID_BONE_PATH_MAP_LEFT : JOINT_ID_BONE_PATH_MAP_RIGHT;
        // A fresh list is created on each call, so entries from an earlier hand bone are dropped.
        transformationJointToTransformReferences = new List<TransformationJointToTransformReference>();

        foreach (var jointPair in boneMap)
        {
            Transform jointTransform = FindChildrenWithName(handBone.gameObject, jointPair.Value);
            if (jointTransform == null)
            {
                LogHelper.LogWarning("Joint transform not found: " + jointPair.Value);
                // Missing joints are logged and skipped, so the list can hold fewer than the 25
                // entries of the map.
                continue;
            }

            TransformationJointToTransformReference jointToBone = new()
            {
                m_XRHandJointID = jointPair.Key,
                jointTransform = jointTransform
            };
            transformationJointToTransformReferences.Add(jointToBone);
        }

        // This must run after the list is complete so that every found joint can be paired with a
        // base driver joint.
        SetRootTransform();
    }

    private Transform FindChildrenWithName(GameObject parent, string keyword)
    {
        // Iterate over all transforms in the hierarchy
        foreach (var renderer in parent.GetComponentsInChildren<Transform>())
        {
            if (renderer.name.Contains(keyword))
            {
                return renderer;
            }
        }
        return null; // No matching child found
    }

    public void ApplyPoses(Dictionary<HandSynchronizationBoneId, Pose> posesByboneId)
    {
        int numJoints = m_JointLocalPoses.Length;
        if (debugAppliedPoses) { 
            if (appliedPoses == null || appliedPoses.Length != numJoints)
            {
                appliedPoses = new Pose[numJoints];
            }
        }

        for (int i = 0; i < numJoints; ++i)
        {
            // Each array index is turned into a joint id and then into the sync bone id used as
            // the dictionary key, so the dictionary needs one entry per joint below EndMarker.
            XRHandJointID jointId = XRHandJointIDUtility.FromIndex(i);
            HandSynchronizationBoneId boneId = jointId.AsHandSynchronizationBoneId();
            Pose pose = Pose.identity;
            // A missing bone gets Pose.identity and an error log, so its slot never keeps the pose
            // from an earlier call.
            if (posesByboneId.ContainsKey(boneId))
            {
                pose = posesByboneId[boneId];
            }
            else{
                LogHelper.LogError("Missing bone: " + jointId);
            }
            m_JointLocalPoses[i] = pose;
            if (debugAppliedPoses) { 
                appliedPoses[i] = pose;
            }
        }

        
        // By this stage all the bones has been set.
        ApplyUpdatedTransformPoses();
    }

    private void LateUpdate()
    {
        // Any exception from the count check or the updates is caught and ignored, including the
        // case where the list was never built because no hand bone was set.
        try
        {
            // Ensure this only runs after transforms are applied
            if (transformationJointToTransformReferences.Count > 0)
            {
                // One sync component reporting finger tracking is enough, whether it is the
                // networked one or the local one.
                if(networkBonesStateSync?.CurrentHandTrackingMode == HandTrackingMode.FingerTracking || localBonesStateSync?.CurrentHandTrackingMode == HandTrackingMode.FingerTracking)
                {
                    foreach (var jointReference in transformationJointToTransformReferences)
                    {
                        jointReference.UpdateTransformRootToJointTransform();
                    }
                }
            }
        }
        catch (Exception)
        {
        }
    }
}
