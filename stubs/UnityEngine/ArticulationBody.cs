// Stand-in for UnityEngine.ArticulationBody: a body in an articulation chain. Each body has one degree
// of freedom per unlocked axis; the joint values of the chain are kept in lists in the root's order.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ArticulationBody : Behaviour
    {
        readonly List<float> m_Positions = new List<float>();
        readonly List<float> m_Velocities = new List<float>();
        readonly List<float> m_Forces = new List<float>();
        readonly List<float> m_Accelerations = new List<float>();
        bool m_Sleeping;

        public ArticulationJointType jointType { get; set; }
        public ArticulationDofLock linearLockX { get; set; }
        public ArticulationDofLock linearLockY { get; set; }
        public ArticulationDofLock linearLockZ { get; set; }
        public ArticulationDofLock swingYLock { get; set; }
        public ArticulationDofLock swingZLock { get; set; }
        public ArticulationDofLock twistLock { get; set; }
        public ArticulationDrive xDrive { get; set; }
        public ArticulationDrive yDrive { get; set; }
        public ArticulationDrive zDrive { get; set; }
        public float mass { get; set; } = 1f;
        public bool useGravity { get; set; } = true;
        public bool immovable { get; set; }
        public float linearDamping { get; set; } = 0.05f;
        public float angularDamping { get; set; } = 0.05f;
        public float jointFriction { get; set; } = 0.05f;
        public float sleepThreshold { get; set; } = 0.005f;
        public Vector3 centerOfMass { get; set; }
        public Vector3 inertiaTensor { get; set; } = Vector3.one;
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isRoot => transform.parent == null || transform.parent.GetComponentInParent<ArticulationBody>() == null;
        public int dofCount => jointType switch
        {
            ArticulationJointType.FixedJoint => 0,
            ArticulationJointType.RevoluteJoint => 1,
            ArticulationJointType.PrismaticJoint => 1,
            _ => (swingYLock != ArticulationDofLock.LockedMotion ? 1 : 0) + (swingZLock != ArticulationDofLock.LockedMotion ? 1 : 0) + (twistLock != ArticulationDofLock.LockedMotion ? 1 : 0)
        };

        public bool IsSleeping() => m_Sleeping;
        public void Sleep() => m_Sleeping = true;
        public void WakeUp() => m_Sleeping = false;

        public void TeleportRoot(Vector3 position, Quaternion rotation)
        {
            transform.position = position;
            transform.rotation = rotation;
        }

        /// <summary>Fills each body's first index in the chain's joint lists; returns the total count.</summary>
        public int GetDofStartIndices(List<int> dofStartIndices)
        {
            dofStartIndices.Clear();
            int total = 0;
            foreach (var body in GetComponentsInChildren<ArticulationBody>())
            {
                dofStartIndices.Add(total);
                total += body.dofCount;
            }
            return total;
        }

        int Size() { int n = 0; foreach (var b in GetComponentsInChildren<ArticulationBody>()) n += b.dofCount; return n; }

        static int Read(List<float> from, List<float> into, int size)
        {
            into.Clear();
            for (int i = 0; i < size; i++) into.Add(i < from.Count ? from[i] : 0f);
            return size;
        }

        static void Write(List<float> into, List<float> from)
        {
            into.Clear();
            into.AddRange(from);
        }

        /// <summary>
        /// These lists live on each body, not on the chain, and nothing is simulated: a Get gives
        /// back what that body's matching Set stored, cut or padded with zeros to the chain's
        /// degree-of-freedom total, which counts this body and the bodies below it.
        /// </summary>
        public int GetJointPositions(List<float> positions) => Read(m_Positions, positions, Size());
        public int GetJointVelocities(List<float> velocities) => Read(m_Velocities, velocities, Size());
        public int GetJointForces(List<float> forces) => Read(m_Forces, forces, Size());
        public int GetJointAccelerations(List<float> accelerations) => Read(m_Accelerations, accelerations, Size());
        public void SetJointPositions(List<float> positions) => Write(m_Positions, positions);
        public void SetJointVelocities(List<float> velocities) => Write(m_Velocities, velocities);
        public void SetJointForces(List<float> forces) => Write(m_Forces, forces);
        public void SetJointAccelerations(List<float> accelerations) => Write(m_Accelerations, accelerations);
    }
}
