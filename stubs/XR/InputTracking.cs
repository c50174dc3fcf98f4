// Stand-in for UnityEngine.XR's InputTracking: the node states of the one stand-in headset (none tracked unless set).
using System;
using System.Collections.Generic;

namespace UnityEngine.XR
{
    public static class InputTracking
    {
        public static readonly List<XRNodeState> NodeStates = new List<XRNodeState>();

        /// <summary>
        /// These events are never raised here; Unity raises them when a node gains or loses
        /// tracking.
        /// </summary>
        public static event Action<XRNodeState> trackingAcquired;
        public static event Action<XRNodeState> trackingLost;

        public static void GetNodeStates(List<XRNodeState> nodeStates)
        {
            nodeStates.Clear();
            nodeStates.AddRange(NodeStates);
        }

        public static Vector3 GetLocalPosition(XRNode node) => NodeStates.Find(s => s.nodeType == node).position;

        public static Quaternion GetLocalRotation(XRNode node)
        {
            var state = NodeStates.Find(s => s.nodeType == node);
            return state.tracked ? state.rotation : Quaternion.identity;
        }
    }
}
