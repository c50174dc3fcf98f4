/*
 * Spawns an emoji network object through the shared ServerSpawner with no input authority. In the
 * spawn callback it parents the object under the KCC found below parentObject's parent, zeroes its
 * local position and passes the controller the spawner and emoji id.
 */
using Fusion;
using Fusion.Addons.KCC;
using Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.NewPlayerController.Runtime.Scripts.PlayerController;
using UnityEngine;

namespace Elrenex.Features.Server.Fusion.Spawner
{
    public class EmojiSpawner : MonoBehaviour
    {
        [SerializeField] private NetworkObject emojiPrefabs;
        [SerializeField] public ServerSpawner _spawner;
        public void SpawnEmoji(Transform parentObject, string emojiID)
        {
            _spawner.SpawnObject(emojiPrefabs, Vector3.zero, Quaternion.identity, PlayerRef.None, (runner, o) =>
            {
                // Expects parentObject to have a parent with a KCC among its children.
                var kcc = parentObject.parent.GetComponentInChildren<KCC>();
                o.transform.SetParent(kcc.transform);
                o.transform.localPosition = new Vector3(0, 0, 0);
                var emojiController = o.GetComponent<EmojiSyncController>();
                emojiController.ServerSpawner = _spawner;
                emojiController.EmojiId = emojiID;
            });
        }
    }
}
