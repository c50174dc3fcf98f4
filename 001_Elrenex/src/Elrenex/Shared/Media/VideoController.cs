/*
 * A networked video object that registers itself with the media resources manager when the network
 * runner spawns it, and unregisters on despawn. Both calls use the string form of the networked
 * video id as the key. If that id changed between spawn and despawn, the removal would use a
 * different key from the one added.
 */
using Elrenex.Core.Ioc;
using Elrenex.Features.Client.StageLight;
using Elrenex.Features.Server.Fusion.Spawner;
using Elrenex.Shared.Datas;
using VContainer;
using UnityEngine;
using UnityEngine.Networking;

namespace Elrenex.Shared.Media
{
    using Fusion;

    [Injectable(Scope.IN_GAME)]
    public class VideoController : NetworkBehaviour
    {
        /// <summary>
        /// Filled by the VContainer injector before Spawned runs; Spawned and Despawned both call
        /// into it.
        /// </summary>
        [Inject] private MediaResourcesManager _mediaResourcesManager;

        [Networked] public Core.Fusion.Sync.Data.VideoData VideoData { get; set; }

        public override void Spawned()
        {
            base.Spawned();
            this._mediaResourcesManager.AddVideosResource(this.VideoData.videoId.ToString(), this);
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            base.Despawned(runner, hasState);
            this._mediaResourcesManager.RemoveVideoResource(this.VideoData.videoId.ToString());
        }

        public void StartVideo()
        {
        }

        public void StopVideo()
        {
        }

        public void GetStreamUrl()
        {
           
        }
    }
}
