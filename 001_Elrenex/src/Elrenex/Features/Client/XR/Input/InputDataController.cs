using Fusion;
using UnityEngine;

namespace Elrenex.Features.Client.XR.Input
{
    /// <summary>
    /// One controller's input for a network tick: its pose, analog grab and activate values, held
    /// states and one-shot actions.
    /// </summary>
    public struct InputDataController : INetworkStruct
    {
        public Vector3 Position;
        public Quaternion LocalRotation;
        public float GrabValue;
        public float ActivateValue;
        public InputState States;
        public InputAction Actions;

        /// <summary>
        /// Clears the held states and one-shot actions once they have been sent.
        /// </summary>
        public void ResetState()
        {
            States = 0;
            Actions = 0;
        }
    }
}
