using Fusion;
using UnityEngine;

namespace Elrenex._App.Shared.InteractionSystem
{
    /// <summary>
    /// Where a hand holds an object, in the object's space: the point, the object's rotation
    /// relative to the hand, and the hand's rotation relative to the object.
    /// </summary>
    public struct GrabPoint : INetworkStruct
    {
        public Vector3 LocalPoint;
        public Quaternion LocalRotation;
        public Quaternion LocalHandRotation;
    }
}
