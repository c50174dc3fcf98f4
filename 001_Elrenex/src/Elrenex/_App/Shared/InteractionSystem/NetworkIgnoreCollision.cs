/*
 * Turns off physics collisions between this object's Colliders and those of registered
 * NetworkColliderCollection entries, but only while the network simulation ticks.
 * FixedUpdateNetwork sets the ignore each tick, and AfterAllTicks turns collision back on once the
 * tick batch ends. BeforeAllTicks sets the ignore again when a resimulation batch starts.
 * AddIgnore and RemoveIgnore edit the replicated list and apply the change at once.
 */
using System.Collections.Generic;
using Fusion;
using UnityEngine;
namespace Elrenex._App.Shared.InteractionSystem
{
    public class NetworkIgnoreCollision : NetworkBehaviour, IAfterAllTicks, IBeforeAllTicks
    {
        public List<Collider> Colliders = new List<Collider>();

        /// <summary>
        /// Replicated list that holds at most 8 collections.
        /// </summary>
        [Networked, Capacity(8)]
        public NetworkLinkedList<NetworkColliderCollection> IgnoredColliderLists { get; }

        private void Awake()
        {
            foreach (var obj in Colliders)
            {
            }
        }
        public override void FixedUpdateNetwork()
        {
            SetAllTo(true);
        }
        public void AddIgnore(NetworkColliderCollection other)
        {
            // Null inputs are skipped. A duplicate entry is not added twice, but the ignore is
            // still applied again.
            if (other == null || other.Colliders == null || Colliders == null) return;
            if (!IgnoredColliderLists.Contains(other))
            {
                IgnoredColliderLists.Add(other);
            }

            HelperExtensions.SetIgnoreCollision(other.Colliders, Colliders, true);
        }
        void SetAllTo(bool value)
        {
            foreach (var col in IgnoredColliderLists)
            {
                if (col == null || col.Colliders == null) continue;
                HelperExtensions.SetIgnoreCollision(col.Colliders, Colliders, value);
            }
        }
        /// <summary>
        /// Collision is restored first, and then the entry is removed so later ticks stop ignoring
        /// it.
        /// </summary>
        public void RemoveIgnore(NetworkColliderCollection other)
        {
            HelperExtensions.SetIgnoreCollision(other.Colliders, Colliders, false);
            if (IgnoredColliderLists.Contains(other))
            {
                IgnoredColliderLists.Remove(other);
            }
        }
        /// <summary>
        /// Collisions stay enabled between tick batches, so the ignore only covers simulation.
        /// </summary>
        public void AfterAllTicks(bool resimulation, int tickCount)
        {
            SetAllTo(false);
        }
        public void BeforeAllTicks(bool resimulation, int tickCount)
        {
            if (resimulation)
                SetAllTo(true);
        }
    }
}
