// Stand-in for XR Hands' XRHandSkeletonDriver: local joint poses written onto the referenced joint transforms.
using System.Collections.Generic;
using Unity.Collections;

namespace UnityEngine.XR.Hands
{
    public class XRHandSkeletonDriver : MonoBehaviour
    {
        public List<JointToTransformReference> jointTransformReferences { get; set; } = new List<JointToTransformReference>();

        protected NativeArray<Pose> m_JointLocalPoses;

        protected virtual void OnEnable()
        {
            // Only allocates the array, all default poses; the XR Hands driver also subscribes to
            // its tracking events here.
            m_JointLocalPoses = new NativeArray<Pose>(XRHandJointID.EndMarker.ToIndex(), Allocator.Persistent);
        }

        protected virtual void OnDisable()
        {
            if (m_JointLocalPoses.IsCreated) m_JointLocalPoses.Dispose();
        }

        protected virtual void ApplyUpdatedTransformPoses()
        {
            if (!m_JointLocalPoses.IsCreated) return;
            foreach (var reference in jointTransformReferences)
            {
                var index = reference.xrHandJointID.ToIndex();
                if (reference.jointTransform == null || index < 0 || index >= m_JointLocalPoses.Length) continue;
                reference.jointTransform.localPosition = m_JointLocalPoses[index].position;
                reference.jointTransform.localRotation = m_JointLocalPoses[index].rotation;
            }
        }
    }
}
