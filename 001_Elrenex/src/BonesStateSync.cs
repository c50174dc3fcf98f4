/*
 * Feeds the local hardware hand's bone data to a reader on this object after each frame's Update,
 * but only while finger tracking is active. Start looks up a collector under the local hand's
 * hardware hand and a reader on this GameObject. LateUpdate then mirrors the collector's tracking
 * mode into CurrentHandTrackingMode. It passes the collector's full poses when they exist, or
 * otherwise builds poses from its rotations plus default positions from the serialized asset.
 */
using Fusion.Addons.HandsSync;
using Fusion.Addons.XRHandsSync;
using Elrenex.Core.Log;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR.Hands;

public class BonesStateSync : MonoBehaviour
{
    [SerializeField]
    private BonesStateScriptableObject defaultBonePositions;
    [SerializeField]
    private LocalHand _localHand;

    public HandTrackingMode CurrentHandTrackingMode { get; set; }
    
    private IBonesCollecter localBoneCollecter;
    private IBonesReader bonesReader;

    // Start is called before the first frame update
    void Start()
    {
        // Both lookups run only once, so if either is missing, LateUpdate never applies poses for
        // the life of this component.
        localBoneCollecter = _localHand.LocalHardwareHand.GetComponentInChildren<IBonesCollecter>();
        bonesReader = GetComponent<IBonesReader>();
	}

    // Update is called once per frame
    private void LateUpdate()
    {
        if (localBoneCollecter != null)
        {
            // The mode is copied every frame, even when it is not finger tracking and no reader
            // exists.
            CurrentHandTrackingMode = localBoneCollecter.CurrentHandTrackingMode;
        }

		if ((localBoneCollecter != null) && (bonesReader != null))
        {
            if (localBoneCollecter.CurrentHandTrackingMode == HandTrackingMode.FingerTracking)
            {
                // Full poses take priority over rotations, and an empty dictionary is treated as
                // not yet filled, so the frame is skipped rather than applying no bones.
                if (localBoneCollecter.CurrentBonesPoses != null)
                {
                    if (localBoneCollecter.CurrentBonesPoses.Count == 0)
                    {
                        LogHelper.Log("CurrentBonesPoses not yet initialized: skipping this frame");
                        return;
                    }
                    ApplyPoses(localBoneCollecter.CurrentBonesPoses);
                    return;
                }

                // Falls back to rotations only when the collector has no pose dictionary at all.
                var posesByBoneId = PosesWithDefaultPositions(localBoneCollecter.CurrentBoneRotations);

                ApplyPoses(posesByBoneId);
            }
		}
    }

    void ApplyPoses(Dictionary<HandSynchronizationBoneId, Pose> posesByboneId)
    {
        bonesReader.ApplyPoses(posesByboneId);
    }

    /// <summary>
    /// Generation pose information for each bone including their position and rotation
    /// </summary>
    /// <param name="boneRotations">All rotations including skeleton</param>
    Dictionary<HandSynchronizationBoneId, Pose> PosesWithDefaultPositions(Dictionary<HandSynchronizationBoneId, Quaternion> boneRotations)
    {
        Dictionary<HandSynchronizationBoneId, Pose> posesByboneId = new Dictionary<HandSynchronizationBoneId, Pose>();

        // Rotations
        foreach (var boneId in boneRotations.Keys)
        {
            // A bone with a rotation but no default position is placed at Vector3.zero with that
            // rotation.
            Vector3 defaultPosition = Vector3.zero;
            if ((defaultBonePositions.bonePositionsByBoneId.ContainsKey(boneId)))
            {
                defaultPosition = defaultBonePositions.bonePositionsByBoneId[boneId];
            }
            posesByboneId[boneId] = new Pose { rotation = boneRotations[boneId], position = defaultPosition };
        }

        // Positions that did not have rotations
        foreach (var boneId in defaultBonePositions.bonePositionsByBoneId.Keys)
        {
            // Bones that have a default position but no rotation are logged and get identity
            // rotation, so the result covers the union of both key sets.
            if (!posesByboneId.ContainsKey(boneId))
            {
                LogHelper.LogError("Missing rotation: " + boneId);
                Vector3 position = defaultBonePositions.bonePositionsByBoneId[boneId];
                posesByboneId[boneId] = new Pose { rotation = Quaternion.identity, position = position };
            }
        }
        return posesByboneId;
    }
}
