/*
 * Keeps an articulation body's joint state in networked arrays so that peers can restore it. On
 * the state authority, AfterAllTicks copies positions, velocities, forces and accelerations for
 * every degree of freedom into the arrays and records whether the root sleeps; it skips the copy
 * while the body stays asleep. Elsewhere, Spawned and each resimulation through BeforeAllTicks
 * call ResetState, which writes the networked values back into the body and sleeps or wakes it.
 * AfterPhysicsStep refreshes only positions, and GetPositionForIndex reads them per link and axis.
 */
using System.Collections.Generic;
using System.Text;
using Fusion;
using Elrenex.Core.Log;
using UnityEngine;

namespace Elrenex._App.Shared.InteractionSystem
{
    /// <summary>
    /// Singular source of truth for networking the articulation body.
    /// </summary>
    public class NetworkArticulationBodyRoot : NetworkBehaviour, IAfterAllTicks, IBeforeAllTicks
    {
        [SerializeField]
        private bool ReorderBodyIndices = true;

        /// <summary>
        /// Each array holds 16 floats, which bounds the total degrees of freedom across all links.
        /// </summary>
        private const int CAPACITY = 16;

        [Networked, Capacity(CAPACITY)]
        private NetworkArray<float> _positions => default;

        [Networked, Capacity(CAPACITY)]
        private NetworkArray<float> _velocities => default;

        [Networked, Capacity(CAPACITY)]
        private NetworkArray<float> _forces => default;

        [Networked, Capacity(CAPACITY)]
        private NetworkArray<float> _accelerations => default;


        /// <summary>
        /// Indicates that all bodies are sleeping.
        /// </summary>
        [Networked]
        private NetworkBool _isSleeping { get; set; }


        /// <summary>
        /// Reused buffer that the GetJoint calls fill and the SetJoint calls read, so a sync does
        /// not allocate a new list.
        /// </summary>
        private List<float> _floatList = new List<float>();
        /// <summary>
        /// Start offset of each link's degrees of freedom in the flat arrays, filled by
        /// GetDofStartIndices.
        /// </summary>
        private List<int> _dofStartIndices = new List<int>();
        private int _dofCount;

        private ArticulationBody _body;
        private ArticulationBody[] _allBodies;

        public override void Spawned()
        {
            _body = GetComponent<ArticulationBody>();
            _allBodies = GetComponentsInChildren<ArticulationBody>();

            TryGetComponent<NetworkTransform>(out var networkTransform);
            // Disables every body, then re-enables them in child order and sets each sleep
            // threshold to 0.1.
            if (ReorderBodyIndices)
            {
                LogHelper.Log("Reorder articulation bodies for " + gameObject.name);

                foreach (ArticulationBody body in _allBodies)
                {
                    body.enabled = false;
                }
                for (int i = 0; i < _allBodies.Length; i++)
                {
                    var body = _allBodies[i];
                    body.enabled = true;
                    body.sleepThreshold = 0.1f;
                }
            }

            // Must run before AfterAllTicks or ResetState below, because both depend on _dofCount.
            UpdateDofAndIndices();

            if (Object.HasStateAuthority == true)
            {
                _isSleeping = false;
                // The authority publishes the current joint state at spawn instead of waiting for
                // the first tick.
                AfterAllTicks(false, 0);
            }
            else
            {
                ResetState();
            }
        }

        public void SetGravity(bool value)
        {
            foreach (var body in _allBodies)
            {
                body.useGravity = value;
            }
        }

        /// <summary>
        /// Example: a link whose start index is 3, read on axis 1, returns _positions[4].
        /// </summary>
        public float GetPositionForIndex(int index, int axis)
        {
            return _positions[_dofStartIndices[index] + axis];
        }

        public void BeforeAllTicks(bool resimulation, int tickCount)
        {
            // Only resimulated ticks restore networked state; forward ticks continue from local
            // physics.
            if (resimulation == true)
            {
                ResetState();
            }
        }

        public bool IsSleeping()
        {
            // Requires both the networked flag and the local root body to be asleep.
            return _isSleeping && _body.IsSleeping();
        }

        [System.Obsolete("Obsolete")]
        private void ResetState()
        {
            if (IsSleeping() == true)
            { 
                return; 
            }

            // GetJointPositions first sizes the buffer to the body; CopyData then overwrites its
            // first _dofCount entries, and the same buffer is reused for all four sets.
            _body.GetJointPositions(_floatList);
            CopyData(_positions, ref _floatList);
            _body.SetJointPositions(_floatList);

            CopyData(_velocities, ref _floatList);
            _body.SetJointVelocities(_floatList);

            CopyData(_forces, ref _floatList);
            _body.SetJointForces(_floatList);

            CopyData(_accelerations, ref _floatList);
            _body.SetJointAccelerations(_floatList);

            // The local body follows the networked sleep flag after the state is written.
            if (_isSleeping)
            {
                _body.Sleep();
            }
            else
            {
                _body.WakeUp();
            }
        }

        public void AfterAllTicks(bool resimulation, int tickCount)
        {
            if (Object.HasStateAuthority == false)
            { 
                return;
            }

            // Keeping the previous flag means the tick on which the body falls asleep is still
            // written, so the last pose is published before updates stop.
            bool wasSleeping = _isSleeping;
            _isSleeping = _body.IsSleeping();

            if (_isSleeping == true && wasSleeping == true)
            {
                // No updates needed.
                return;
            }

            _body.GetJointPositions(_floatList);
            // Only the first _dofCount values are copied into the networked array.
            _positions.CopyFrom(_floatList, 0, _dofCount);

            _body.GetJointVelocities(_floatList);
            _velocities.CopyFrom(_floatList, 0, _dofCount);

            _body.GetJointForces(_floatList);
            _forces.CopyFrom(_floatList, 0, _dofCount);

            _body.GetJointAccelerations(_floatList);
            _accelerations.CopyFrom(_floatList, 0, _dofCount);
        }

        /// <summary>
        /// Logs prefix, count and values, for example "pos count: 2 :: 0.1, 0.2, ".
        /// </summary>
        private void PrintList(string prefix, List<float> list)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(prefix);
            stringBuilder.Append(" count: ");
            stringBuilder.Append(list.Count);
            stringBuilder.Append(" :: ");

            foreach (var item in list)
            {
                stringBuilder.Append(item);
                stringBuilder.Append(", ");
            }

            LogHelper.Log(stringBuilder.ToString());
        }

        /// <summary>
        /// Copies by index, so the destination must already hold at least _dofCount entries.
        /// </summary>
        private void CopyData(NetworkArray<float> from, ref List<float> to)
        {
            for (int i = 0; i < _dofCount; i++)
            {
                to[i] = from[i];
            }
        }

        private void UpdateDofAndIndices()
        {
            // Fills the start offsets and returns the total number of degrees of freedom.
            _dofCount = _body.GetDofStartIndices(_dofStartIndices);
        }

        /// <summary>
        /// Sets the internal position of the articulation body to the currently read values.
        /// Should be called after physics simulation was performed.
        /// </summary>
        public void AfterPhysicsStep()
        {
            if (_isSleeping)
            {
                return;
            }

            _body.GetJointPositions(_floatList);
            _positions.CopyFrom(_floatList, 0, _dofCount);
        }
    }
}
