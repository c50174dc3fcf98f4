/*
 * Mirrors the room's live streams as spawned stream objects. UpdateListStream asks the API for the
 * streams of the current room id and records every returned id. For each stream that
 * MediaResourcesManager does not yet know, it asks ServerSpawner to spawn a StreamController.
 * Because StreamController registers itself when spawned, repeated calls do not spawn the same
 * stream twice. Any exception in this chain is caught and logged only as a warning.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Fusion;
using Elrenex.Core.Fusion.Sync.Data;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Features.Server.Fusion.Spawner;
using Elrenex.Features.Server.Sync;
using Elrenex.Shared.Manager;
using Elrenex.Shared.VContainer;
using UnityEngine;

namespace Elrenex.Shared.Media
{
    [Injectable(Scope.IN_GAME)]
    public class StreamsManager : NetworkBehaviour
    {
        public ServerSpawner ServerSpawner;

        private InGamePresenter _inGamePresenter => InGameLifeTimeScope.Instance.InGamePresenter;
        /// <summary>
        /// Ids from the latest successful response; the list is cleared and refilled on each
        /// success.
        /// </summary>
        private List<string> _lastestStreams = new List<string>();

        [ContextMenu("Load list stream")]
        public async void UpdateListStream()
        {
            try
            {
                string roomId = _inGamePresenter.GetManager<InGameDataManager>().RoomSettingsController.RoomSettings.RoomID.ToString();
                CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                ListStreamResponse response = await _inGamePresenter.GetManager<ElrenexApi>().Streaming
                    .ListUserStream(roomId);
                // On an unsuccessful response, the recorded ids and the spawned streams are left
                // as they were.
                if (response.success==true)
                {
                    _lastestStreams.Clear();

                    foreach (LiveStream liveStream in response.liveStreams)
                    {
                        _lastestStreams.Add(liveStream.id);
                        if (!_inGamePresenter.GetManager<MediaResourcesManager>().GetStreamById(liveStream.id))
                        {
                            StreamData streamData = new StreamData()
                            {
                                streamId = liveStream.id,
                                streamName = String.IsNullOrEmpty(liveStream.name)? _inGamePresenter.GetManager<InGameDataManager>().RoomSettingsController.RoomSettings.RoomName: (NetworkString<_64>)liveStream.name,
                                streamUrl = "",
                            };
                            AddStream(streamData);
                        }
                    }

                    RemoveStreams();
                }
            }
            catch (Exception e)
            {
                LogHelper.LogWarning($"Get list stream unsuccess!");
            }
        }

        /// <summary>
        /// Spawning goes through the inspector-assigned ServerSpawner, with this manager passed
        /// along.
        /// </summary>
        public void AddStream(StreamData streamData)
        {
            ServerSpawner.SpawnStreamObject(this, streamData);
        }

        public void RemoveStreams()
        {
        }

        /// <summary>
        /// A context-menu entry that spawns one stream from fixed sample values through the same
        /// AddStream path.
        /// </summary>
        [ContextMenu("AddStream")]
        public void TestAddStream()
        {
            StreamData streamData = new StreamData()
            {
                streamId = "cb49c845bc784409f79a7c750ce3de89",
                streamName = "Stream's Demo",
                streamUrl = "fdgfdgdf",
            };
            AddStream(streamData);
        }
    }
}
