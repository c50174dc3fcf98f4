/*
 * Exposes a settable Fusion network object prefab for the user.
 */
using UnityEngine;

namespace Fusion.XR.Shared
{
    public interface IUserSpawner
    {
		NetworkObject UserPrefab { get; set; }
    }
}
