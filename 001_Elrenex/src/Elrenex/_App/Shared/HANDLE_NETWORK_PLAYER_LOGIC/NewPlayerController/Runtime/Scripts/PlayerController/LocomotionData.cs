/*
 * A networked emoji effect. Spawned looks up the synced EmojiId in a serialized list of id–prefab
 * pairs. On a match it instantiates that prefab under the visual parent and plays its "Show"
 * animation state. Only the peer with state authority schedules the despawn, through the injected
 * ServerSpawner, via TaskUtil.Delay with an argument of 3. Every peer builds its own visual copy
 * from the synced id.
 */
using Fusion;
using Elrenex.Core.Ioc;
using Elrenex.Features.Server.Fusion.Spawner;
using Elrenex.Shared.Utils;
using Elrenex.Shared.VContainer;
using System.Collections.Generic;
using UnityEngine;

namespace Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.NewPlayerController.Runtime.Scripts.PlayerController
{
    [Injectable(Elrenex.Core.Ioc.Scope.IN_GAME)]
    public class EmojiSyncController : NetworkBehaviour
    {
        [SerializeField] private GameObject _visualParent;
        public ServerSpawner ServerSpawner {get;set;}

        [SerializeField] private List<EmojiData> _listEmojiPrefabs = new List<EmojiData>();
        [Networked] public NetworkString<_16> EmojiId {get;set;}

        private Elrenex.Features.Server.Sync.InGamePresenter _inGamePresenter => InGameLifeTimeScope.Instance.InGamePresenter;

        public override void Spawned()
        {
            base.Spawned();
            OnChangeEmojiId();

            // Gating on state authority means the despawn is requested once rather than by every
            // peer. ServerSpawner must be assigned before Spawned runs.
            if(HasStateAuthority)
            {
                TaskUtil.Delay(this, () =>
                {
                    ServerSpawner.DespawnObject(Object);
                }, 3);
            }
        }

        public void OnChangeEmojiId()
        {
            var emojiData = _listEmojiPrefabs.Find(item => item.id == EmojiId);
            // An id with no matching entry shows nothing and logs nothing. The object still
            // despawns on schedule.
            if(emojiData != null)
            {
                var emojiObject = Instantiate(emojiData.emojiPrefab, _visualParent.transform);
                var animator = emojiObject.GetComponentInChildren<Animator>();
                animator.Play("Show");
            }
        }
    }

    [System.Serializable]
    public class EmojiData
    {
        public string id;
        public GameObject emojiPrefab;
    }
}
