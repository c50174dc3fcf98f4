/*
 * Holds a public, inspector-assigned list of colliders on a networked object; Awake iterates over
 * that list.
 */
using Fusion;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Elrenex._App.Shared.InteractionSystem
{
    public class NetworkColliderCollection : NetworkBehaviour
    {
        public List<Collider> Colliders;
        private void Awake()
        {
            foreach (var col in Colliders)
            {
            }
        }
    }
}
