using Fusion;
using UnityEngine;

public partial class NetworkManager
{
    /// <summary>
    /// Spawns the player prefab at the origin with the given player as its input authority.
    /// </summary>
    private void SpawnPlayer(PlayerRef player)
    {
        Runner.Spawn(playerPrefab, Vector3.zero, Quaternion.identity, player);
    }
}
