/*
 * Turns received video records into networked video objects. Each Video becomes a VideoData that
 * carries only the id and name, with no url, and goes to the assigned ServerSpawner together with
 * this manager. A context-menu entry spawns one test video from fixed values.
 */
using System.Collections.Generic;
using Elrenex.Core.Ioc;
using Elrenex.Features.Client.StageLight;
using Elrenex.Features.Server.Fusion.Spawner;
using Elrenex.Shared.Datas;
using VContainer;
using UnityEngine;

namespace Elrenex.Shared.Media
{
    using Fusion;

    [Injectable(Scope.IN_GAME)]
    public class VideosManager : NetworkBehaviour
    {
        public ServerSpawner ServerSpawner;

        //sau khi nhan được list video thì add vào đây
        public void AddVideoData(List<Video> videos)
        {
            // An empty list spawns nothing. Each entry is passed to the spawner on its own,
            // including repeated ids.
            for (var i = 0; i < videos.Count; i++)
            {
                Core.Fusion.Sync.Data.VideoData data = new Core.Fusion.Sync.Data.VideoData()
                {
                    videoId = videos[i].id,
                    videoName = videos[i].name,
                };
                this.AddVideo(data);
            }
        }

        public void AddVideo(Core.Fusion.Sync.Data.VideoData videoData)
        {
            // ServerSpawner is a public field set outside this class, so it must be assigned
            // before any video is added.
            this.ServerSpawner.SpawnVideoObject(this, videoData);
        }

        [ContextMenu("AddVideo")]
        public void TestVideoStream()
        {
            Core.Fusion.Sync.Data.VideoData data = new Core.Fusion.Sync.Data.VideoData()
            {
                videoId = "dfdfdsfds",
                videoName = "Stream's Tester",
                videoUrl = "fdgfdgdf"
            };
            this.AddVideo(data);
        }
    }
}
