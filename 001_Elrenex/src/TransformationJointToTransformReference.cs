/*
 * Pairs a hand joint ID with a bone and gives that bone a source transform's local rotation plus
 * an Euler offset, but only when a source is linked.
 */
using System;
using UnityEngine;
using UnityEngine.XR.Hands;

[Serializable]
public partial class TransformationJointToTransformReference {
    public XRHandJointID m_XRHandJointID;
    public Transform jointTransform;
    public Transform transformRoot;
    public Vector3 offset;

    public void UpdateTransformRootToJointTransform() {
        if (transformRoot) {
            jointTransform.localRotation = transformRoot.localRotation * Quaternion.Euler(offset);
        }
    }
}
