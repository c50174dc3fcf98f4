/*
 * Holds the media objects present in the session in four string-keyed dictionaries: streams,
 * videos, music info and cameras. Add methods insert a new entry or overwrite an existing one.
 * Remove methods ignore unknown ids, except streams, where an unknown id is logged as an error.
 * StreamController fills and empties the stream table from its own Spawned and Despawned.
 * StreamsManager checks GetStreamById before spawning, so a stream is spawned only once.
 * ResolveSoundUrl turns a sound id into either a local file URL or a URL fetched from the API.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Elrenex.Core.Log;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Features.Server.Sync;
using Elrenex.Features.Server.Sync.ChildComponent;
using Elrenex.Shared.Utils;
using Elrenex.Shared.VContainer;
using UnityEngine;

namespace Elrenex.Shared.Media
{
    public class MediaResourcesManager : MonoBehaviour
    {
        /// <summary>
        /// Keyed by the stream id string taken from StreamData; entries appear and disappear with
        /// the spawned StreamController objects.
        /// </summary>
        private Dictionary<string, StreamController> _dicStreams = new Dictionary<string, StreamController>();
        private Dictionary<string, VideoController> _dicVideos = new Dictionary<string, VideoController>();
        private Dictionary<string, MusicInfor> _dicMusics = new Dictionary<string, MusicInfor>();
        private Dictionary<string, CameraComponentNetworkSync> _dicCameras = new Dictionary<string, CameraComponentNetworkSync>();

        public void AddCamera(string id, CameraComponentNetworkSync camera)
        {
            if (!_dicCameras.TryGetValue(id, out _))
            {
                _dicCameras.Add(id, camera);
            }
            else
            {
                _dicCameras[id] = camera;
            }
            
        }

        public void RemoveCamera(string id)
        {
            if (_dicCameras.ContainsKey(id))
            {
                _dicCameras.Remove(id);
            }
        }

        public void AddMusicsResource(string keyMusic, MusicInfor audioMusic)
        {
            if (!_dicMusics.TryGetValue(keyMusic, out _))
            {
                _dicMusics.Add(keyMusic, audioMusic);
            }
            else
            {
                _dicMusics[keyMusic] = audioMusic;
            }
        }

        /// <summary>
        /// ToList returns a new list, so callers can iterate it while entries are added or removed.
        /// </summary>
        public List<StreamController> GetStreamResources()
        {
            return _dicStreams.Values.ToList();
        }

        public List<VideoController> GetVideoResources()
        {
            return _dicVideos.Values.ToList();
        }

        public List<CameraComponentNetworkSync> GetCameraResources()
        {
            return _dicCameras.Values.ToList();
        }

        public void AddVideosResource(string id, VideoController videoController)
        {
            if (!_dicVideos.TryGetValue(id, out _))
            {
                _dicVideos.Add(id, videoController);
            }
            else
            {
                _dicVideos[id] = videoController;
            }
        }

        public void RemoveVideoResource(string id)
        {
            if (_dicVideos.ContainsKey(id))
            {
                _dicVideos.Remove(id);
            }
        }

        /// <summary>
        /// Only forgets the references; no spawned object is despawned or destroyed here.
        /// </summary>
        public void ClearAllMedia()
        {
            _dicStreams.Clear();
            _dicVideos.Clear();
            _dicMusics.Clear();
            _dicCameras.Clear();
        }

        #region Stream Resource

        public void AddStreamsResource(string id, StreamController streamController)
        {
            if (!_dicStreams.TryGetValue(id, out _))
            {
                _dicStreams.Add(id, streamController);
            }
            else
            {
                _dicStreams[id] = streamController;
            }
        }

        public void RemoveStreamResource(string id)
        {
            if (_dicStreams.ContainsKey(id))
            {
                _dicStreams.Remove(id);
            }
            else
            {
                LogHelper.LogError($"Not found stream with ID [{id}] ");
            }
        }

        /// <summary>
        /// Reports presence only; callers that need the controller itself must use
        /// GetStreamResources.
        /// </summary>
        public bool GetStreamById(string id)
        {
            if (_dicStreams.ContainsKey(id))
            {
                return true;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// A missing id yields a newly constructed MusicInfor rather than null, so callers cannot
        /// tell a missing id from an empty entry.
        /// </summary>
        public MusicInfor GetMusicInforById(string id)
        {
            if (_dicMusics.ContainsKey(id))
            {
                return _dicMusics[id];
            }

            return new MusicInfor();
        }

        /// <summary>
        /// On a miss, TryGetValue leaves the out parameter at its default value and false is
        /// returned.
        /// </summary>
        public bool GetCameraById(string id, out CameraComponentNetworkSync cameraComponentNetworkSync)
        {
            if (_dicCameras.TryGetValue(id,out  cameraComponentNetworkSync))
            {
                return true;
            }

            return false;
        }

        
        public async Task<string> ResolveSoundUrl(string id, bool useDiskCache)
        {
            string path = await GlobalHelper.GetSavePath(id);
            if (!useDiskCache && File.Exists(path))
            {
                return "file://" + path;
            }
            // A null API is logged and no URL is returned.
            if (InGameLifeTimeScope.Instance.InGamePresenter.GetManager<ElrenexApi>() == null)
            {
                LogHelper.Log("Elrenex Api null");
                return null;
            }

            // Int32.Parse throws on non-numeric text, so this path needs ids that are decimal
            // integers, for example "42".
            return await InGameLifeTimeScope.Instance.InGamePresenter.GetManager<ElrenexApi>().GetAudioVideoUrlById(Int32.Parse(id));
        }
    }
}
