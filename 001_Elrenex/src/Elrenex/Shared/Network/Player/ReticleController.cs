using System;
using UnityEngine;

namespace Elrenex.Shared.Network.Player
{
    /// <summary>The reticle of a hand's XR ray; it says when the ray leaves what it pointed at.</summary>
    public class ReticleController : MonoBehaviour
    {
        public event Action OnXRRayExit;
    }
}
