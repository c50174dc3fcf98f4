using System;
using UnityEngine;

namespace Elrenex.Shared.Network.Player
{
    /// <summary>The rig's teleport provider; it says where a teleport goes and where it came from.</summary>
    public class TeleportationProviderAdvanced : MonoBehaviour
    {
        public event Action<Vector3, Vector3> OnTeleport;
    }
}
