using System;
using UnityEngine;

namespace Elrenex.Shared.Network.Player.HandInteraction
{
    /// <summary>An object a Grabber can hold; it says when a grab starts and ends.</summary>
    public class Grabble : MonoBehaviour
    {
        public event Action OnStartGrab;
        public event Action OnEndGrab;
    }
}
