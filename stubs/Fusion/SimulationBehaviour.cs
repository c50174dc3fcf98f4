// Stand-in for Fusion's SimulationBehaviour: a MonoBehaviour the in-process runner ticks each frame.
using UnityEngine;

namespace Fusion
{
    public abstract class SimulationBehaviour : MonoBehaviour
    {
        public NetworkRunner Runner;
        public NetworkObject Object;

        public virtual void FixedUpdateNetwork() { }

        public virtual void Render() { }
    }
}
