// Stand-in for Fusion's NetworkTransform: the networked transform of an object (plain).
using UnityEngine;

namespace Fusion
{
    public class NetworkTransform : NetworkBehaviour
    {
        public void Teleport(Vector3? position = null, Quaternion? rotation = null)
        {
            if (position.HasValue) transform.position = position.Value;
            if (rotation.HasValue) transform.rotation = rotation.Value;
        }
    }
}
