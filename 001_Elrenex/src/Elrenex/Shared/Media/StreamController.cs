/*
 * A networked object for one live stream. When spawned, it registers itself in
 * MediaResourcesManager under StreamData.streamId, and when despawned, it removes itself. This
 * keeps that registry matched to the stream objects spawned on each peer. RunDespawn asks the
 * runner to despawn the object, which leads into Despawned and removes the entry.
 */
using Fusion;
using Elrenex.Core.Fusion.Sync.Data;
using Elrenex.Core.Ioc;
using Elrenex.Shared.VContainer;

namespace Elrenex.Shared.Media
{
    [Injectable(Scope.IN_GAME)]
    public class StreamController : NetworkBehaviour
    {
        [Networked] [UnitySerializeField]
        public StreamData StreamData { get; set; }

        public override void Spawned()
        {
            base.Spawned();
            StreamData streamData = StreamData;
       
            var mediaManager = InGameLifeTimeScope.Instance.InGamePresenter.GetManager<MediaResourcesManager>(); 
            mediaManager.AddStreamsResource(streamData.streamId.ToString(), this);
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            base.Despawned(runner, hasState);
            // The id must match the one used in Spawned; otherwise RemoveStreamResource logs a
            // not-found error and the old entry stays.
            StreamData streamData = StreamData;
            
            var mediaManager = InGameLifeTimeScope.Instance.InGamePresenter.GetManager<MediaResourcesManager>();
            mediaManager.RemoveStreamResource(streamData.streamId.ToString());
        }

        public void RunDespawn()
        {
            NetworkObject networkObject = GetComponent<NetworkObject>();
            // Without a NetworkObject there is nothing the runner can despawn.
            if (Equals(networkObject, null))
            {
                return;
            }

            Runner.Despawn(networkObject);
        }
    }
}
