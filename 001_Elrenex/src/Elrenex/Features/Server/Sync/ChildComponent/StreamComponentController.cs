/*
 * Drives a networked screen object. It replaces every material on a visual's renderers with a
 * stream material, then feeds that material from a camera, an HLS video URL or a WebRTC feed,
 * depending on the synced source type. SetStreamDataDefault runs the required order: find the
 * renderers and create the media player, save the original materials, strip and replace them,
 * apply the source type and then the source id, and finally apply the on flag. The client with
 * state authority only asks the API to start a video stream. Other clients fetch URLs and play
 * them locally through AVPro or the WebRTC controller. Every material swap and every reset to the
 * originals reads the same saved per-renderer material lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using RenderHeads.Media.AVProVideo;
using Elrenex.Common.Data.Network;
using Elrenex.Core.GameState;
using Elrenex.Core.Log;
using Elrenex.Core.Networking.GraphQL;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Features.Server.Sync.Data;
using Elrenex.Shared.Manager;
using Elrenex.Shared.Media;
using Elrenex.Shared.Utils;
using Elrenex.Shared.VContainer;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    public class StreamComponentController : ChildComponentControllerBase
    {
        /// <summary>
        /// Last applied on flag. OnIsOnChanged and a successful API start both write it, and
        /// OnChangedSourceType reads it to decide whether to strip the materials first.
        /// </summary>
        private bool _isOn;
        /// <summary>
        /// Stored as a string. Wherever a branch is chosen it is upper-cased and parsed into
        /// SourceType, so "video" and "VIDEO" pick the same case.
        /// </summary>
        private string _sourceType;
        private string _sourceId;

        private bool _isStreamVideoPlay;
        
        /// <summary>
        /// Template for the media player. Each controller instantiates its own copy of it into
        /// _currentMediaPlayer.
        /// </summary>
        [SerializeField] private MediaPlayer _mediaPlayerAvPro;
        [SerializeField] private ApplyToMesh _applyToMeshAvPro;
        /// <summary>
        /// Put into every slot for VIDEO and STREAM. WebRTC frames are written into its _BaseMap,
        /// so every slot holding it shows them.
        /// </summary>
        [SerializeField] private Material _currentMatStreamVideo;
        
        private Transform _visual;
        private WebRTCPlayerController _webRtcPlayerController;
        private MeshRenderer[] _arrMeshRenderers;
        private SkinnedMeshRenderer[] _arrSkinnedMeshRenderers;
        
        private MediaPlayer _currentMediaPlayer;
        /// <summary>
        /// HLS URL from the viewer API, kept so that a replay after a load failure or a later
        /// switch-on can reopen it.
        /// </summary>
        private string _currentVideoMediaPath;
        
        protected InGamePresenter _inGamePresenter => InGameLifeTimeScope.Instance.InGamePresenter;
        /// <summary>
        /// Read once in SetStreamDataDefault and not refreshed by a reset.
        /// </summary>
        private bool _hasStateAuthority;
        private Material _currentMatStream;
        
        public void SetStreamDataDefault(StreamObjectComponentSyncData streamObjectComponentSyncData,
            Transform visual)
        {
            _hasStateAuthority = _inGamePresenter.GetManager<InGameDataManager>().RoomSettingsController.HasStateAuthority;
            _visual = visual;
            _isOn = streamObjectComponentSyncData.isOn;
            _sourceType = streamObjectComponentSyncData.sourceType.ToString();
            _sourceId = streamObjectComponentSyncData.sourceId.ToString();

            SetupComponentDataDefault(_visual);
            SetupStreamObject();
            OnChangedSourceType(_sourceType);
            OnChangedSourceId(_sourceId);

            // The on flag is applied only when there is a non-empty source id; otherwise the
            // renderers keep the stream material and playback is neither started nor stopped.
            var id = _sourceId.ToString();
            if (!string.IsNullOrEmpty(id))
            {
                OnIsOnChanged(_isOn);
            }
        }

        /// <summary>
        /// Fills either missing reference by loading it from Resources by name.
        /// SetupComponentDataDefault instantiates _mediaPlayerAvPro, so that field needs a value by
        /// then.
        /// </summary>
        public void SetupStreamStaticComponent()
        {
            if(_mediaPlayerAvPro == null)
                _mediaPlayerAvPro = Resources.Load<MediaPlayer>("MediaPlayer");
            if(_currentMatStreamVideo == null)
                _currentMatStreamVideo = Resources.Load<Material>("M_TestAVPRO");
        }

        /// <summary>
        /// Takes the load-failure handler off the player so that a disabled controller gets no more
        /// failure events. Only SetupComponentDataDefault adds it back.
        /// </summary>
        private void OnDisable()
        {
            if (_currentMediaPlayer != null)
                _currentMediaPlayer.OnActionShowErrorLoadFail -= OnShowErrorLoadFalse;
        }

        private void SetupComponentDataDefault(Transform visual)
        {
            _webRtcPlayerController = GetComponent<WebRTCPlayerController>();
            
            // The check is on the _visual field, while the player is parented under the argument's
            // parent. Both callers pass _visual, so the two are the same transform.
            if (_visual == null)
            {
                LogHelper.LogWarning("GameObject is null.");
                return;
            }
            // The true argument includes inactive children, so renderers under disabled objects
            // are also swapped and restored.
            _arrMeshRenderers = _visual.gameObject.GetComponentsInChildren<MeshRenderer>(true);
            _arrSkinnedMeshRenderers = _visual.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
                
            // Created once per controller; later resets keep the same player and its ApplyToMesh.
            if(_currentMediaPlayer == null)
                _currentMediaPlayer = Instantiate(_mediaPlayerAvPro, visual.parent);
            if(_currentMediaPlayer != null)
                _applyToMeshAvPro = _currentMediaPlayer.GetComponent<ApplyToMesh>();
            // Subscribes on every call, including each reset, while the player is reused; the
            // handler is taken off first, so repeated resets keep it subscribed once.
            _currentMediaPlayer.OnActionShowErrorLoadFail -= OnShowErrorLoadFalse;
            _currentMediaPlayer.OnActionShowErrorLoadFail += OnShowErrorLoadFalse;
        }

        private void OnShowErrorLoadFalse(bool isLoadFalse)
        {
            // On a load failure, OnPlayVideoStream is retried after TaskUtil.Delay with 2. Each
            // new failure schedules another try, and a false flag schedules none.
            if (isLoadFalse)
            {
                TaskUtil.Delay(this, () =>
                {
                    LogHelper.Log("Replay Video Stream");
                    OnPlayVideoStream();
                }, 2);
            }
        }

        private void OnPlayVideoStream()
        {
            // Only viewers play, and only after a URL has arrived; for the authority or an empty
            // path nothing happens. The second OpenMedia argument starts playback as soon as the
            // media opens.
            if (!string.IsNullOrEmpty(_currentVideoMediaPath) && !_hasStateAuthority)
            {
                _currentMediaPlayer.OpenMedia(new MediaPath(_currentVideoMediaPath, MediaPathType.AbsolutePathOrURL), true);
                // Makes ApplyToMesh write the video texture into the _BaseMap property of the
                // target renderer's material.
                _applyToMeshAvPro.TexturePropertyName = "_BaseMap";
                LogHelper.Log("Play Media");
            }
        }
        
        /// <summary>
        /// The stored _isOn takes the isOn argument first, so both branches follow the same flag:
        /// the first starts the stream or resets the materials, the second plays or stops a
        /// viewer's media once.
        /// </summary>
        public void OnIsOnChanged(bool isOn)
        {
            _isOn = isOn;
            // Start stream by param isOn
            if (isOn)
            {
                if (_hasStateAuthority)
                {
                    StartStreamVideoByApi(_sourceId);
                }
            }
            else
            {
                
                OnStopStreamObject();
            }

            // Local playback is handled only by viewers. The authority's part ended with the API
            // call or the material reset above.
            if (!_hasStateAuthority)
            {
                if (_isOn)
                {
                    OnPlayVideoStream();
                }
                else
                {
                    StopVideoStream();
                }
            }
        }

        private void SetupStreamObject()
        {
            LogHelper.Log("SetupStreamObject");
            // The originals must be saved before RemoveAllBaseMaterial empties the renderers, and
            // the video material goes in only after they are empty.
            GetMaterialsDefault();
            RemoveAllBaseMaterial();
            SetupVideoSourceType();
        }
        
        /// <summary>
        /// One list per renderer, mesh renderers first and then skinned ones. It is saved once for
        /// each visual, since on a reset the renderers already hold the stripped or stream materials.
        /// </summary>
        public List<List<Material>> _materialsDefault = new();
        private Transform _materialsDefaultVisual;
        private void GetMaterialsDefault()
        {
            if (_materialsDefaultVisual == _visual)
                return;
            _materialsDefaultVisual = _visual;
            _materialsDefault.Clear();
            if (_arrMeshRenderers.Length > 0)
            {
                foreach (var meshRender in _arrMeshRenderers)
                {
                    // Unity's materials getter returns this renderer's own instances, so each
                    // saved list keeps the renderer's slot count and order.
                    _materialsDefault.Add(meshRender.materials.ToList());
                }
            }
            if (_arrSkinnedMeshRenderers.Length > 0)
            {
                foreach (var skinnedMeshRender in _arrSkinnedMeshRenderers)
                {
                    _materialsDefault.Add(skinnedMeshRender.materials.ToList());
                }
            }
        }

        private void RemoveAllBaseMaterial()
        {
            // Every material is copied into the removal list and then removed, so each renderer
            // ends up with an empty material array; a renderer with three slots goes to zero. From
            // then on the slot counts exist only in _materialsDefault.
            if (_arrMeshRenderers.Length > 0)
            {
                foreach (var meshRender in _arrMeshRenderers)
                {
                    var baseMatOnMesh = meshRender.materials.ToList();
                    var lstBaseMatCanRemove = new List<Material>();
                    for (int i = 0; i <  baseMatOnMesh.Count; i++)
                    {
                        lstBaseMatCanRemove.Add( baseMatOnMesh[i]);
                    }
                    for (var i = 0; i < lstBaseMatCanRemove.Count; i++)
                    {
                        baseMatOnMesh.Remove(lstBaseMatCanRemove[i]);
                    }
                    Material[] materials = baseMatOnMesh.ToArray();
                    meshRender.materials = materials;
                }
            }
            
            if (_arrSkinnedMeshRenderers.Length > 0)
            {
                foreach (var skinnedMeshRender in _arrSkinnedMeshRenderers)
                {
                    var baseMatOnMesh = skinnedMeshRender.materials.ToList();
                    var lstBaseMatCanRemove = new List<Material>();
                    for (int i = 0; i <  baseMatOnMesh.Count; i++)
                    {
                        lstBaseMatCanRemove.Add( baseMatOnMesh[i]);
                    }
                    for (var i = 0; i < lstBaseMatCanRemove.Count; i++)
                    {
                        baseMatOnMesh.Remove(lstBaseMatCanRemove[i]);
                    }
                    Material[] materials = baseMatOnMesh.ToArray();
                    skinnedMeshRender.materials = materials;
                }
            }
        }
        
        private void SetupVideoSourceType()
        {
            SetMaterialStream(_currentMatStreamVideo);
            // ApplyToMesh targets the first mesh renderer, or the first skinned renderer when
            // there are no mesh renderers.
            if(_arrMeshRenderers != null && _arrMeshRenderers.Length > 0)
                _applyToMeshAvPro.MeshRenderer = _arrMeshRenderers[0];
            else
            {
                _applyToMeshAvPro.MeshRenderer = _arrSkinnedMeshRenderers[0];
            }
            
            LogHelper.Log("OnPlayStreamObject: " + _currentMatStreamVideo.name);
        }
        
        /// <summary>
        /// For each mesh renderer, then each skinned one, assigns one copy of matStream for every
        /// material slot in that renderer's saved list.
        /// </summary>
        private void SetMaterialStream(Material matStream)
        {
            // Example: saved lists of 2 and 1 slots for two mesh renderers and 3 slots for one
            // skinned renderer give [m, m], [m] and [m, m, m]. The saved slot count is kept and
            // each slot takes the parameter.
            for (var j = 0; j < _arrMeshRenderers.Length; j++)
            {
                List<Material> lstMat = new();

                foreach (Material mat in _materialsDefault[j])
                {
                    lstMat.Add(matStream);
                }
                _arrMeshRenderers[j].materials = lstMat.ToArray();
                
            }
            for (var j = 0; j < _arrSkinnedMeshRenderers.Length; j++)
            {
                // Skinned lists come after all the mesh lists, so skinned renderer j reads index
                // mesh count + j; with two mesh renderers, skinned renderer 0 reads index 2.
                _arrSkinnedMeshRenderers[j].materials = _materialsDefault[_arrMeshRenderers.Length + j].Select(_ => matStream).ToArray();
            }
        }
        
        public void OnStopStreamObject()
        {
            LogHelper.Log("OnStopStreamObject");
            ResetMaterials();
        }

        /// <summary>
        /// Each renderer gets its own saved list back, mesh renderers first and then skinned ones.
        /// </summary>
        private void ResetMaterials()
        {
            // Renderers are emptied first and then given their saved instances back, so afterwards
            // no slot holds the stream material.
            RemoveAllBaseMaterial();
            for (var i = 0; i < _arrMeshRenderers.Length; i++)
            {
                _arrMeshRenderers[i].materials = _materialsDefault[i].ToArray();
            }
            for (var i = 0; i < _arrSkinnedMeshRenderers.Length; i++)
            {
                _arrSkinnedMeshRenderers[i].materials = _materialsDefault[_arrMeshRenderers.Length + i].ToArray();
            }
        }
        
        private void StopVideoStream()
        {
            if (_currentMediaPlayer != null)
            {
                _currentMediaPlayer.Stop();
                LogHelper.Log("Stop Media");
            }
        }
        
        /// <summary>
        /// Reached only by the authority from OnIsOnChanged. The room id is sent as both the first
        /// and the third argument. A null response changes nothing; on success the local state
        /// records a playing VIDEO source with this id. Because the method is async void, callers
        /// continue before the reply arrives.
        /// </summary>
        public async void StartStreamVideoByApi(string videoId)
        {
            var roomId = _inGamePresenter.GetManager<InGameDataManager>().RoomSettingsController.RoomSettings.RoomID;
            var response = await _inGamePresenter.GetManager<ElrenexApi>().Streaming.StartVideoStream(roomId.ToString(), videoId.ToString(), roomId.ToString());
            if (response == null)
            {
                return;
            }
            if (response.success == true)
            {
                _isStreamVideoPlay = true;
                _isOn = true;
                _sourceType = SourceType.VIDEO.ToString();
                _sourceId = videoId;
            }
        }
        
        public void OnChangedSourceType(string sourceType)
        {
            // Any playing media is stopped first, even when the new type is empty and nothing else
            // follows.
            StopVideoStream();
            if(string.IsNullOrEmpty(sourceType))
                return;

            // When the screen is on, the renderers are emptied before the new source's material
            // goes in; the slot counts come from _materialsDefault either way.
            if (_isOn)
            {
                LogHelper.Log("OnChangeSourceType " + sourceType);
                RemoveAllBaseMaterial();
            }

            // Upper-casing lets "camera" select CAMERA. Enum.Parse throws an ArgumentException for
            // a name that is not a SourceType member.
            var enumTypeSource = Enum.Parse<SourceType>(sourceType.ToUpper());
            switch (enumTypeSource)
            {
                case SourceType.CAMERA:
                {
                    SetupCameraSourceType();
                    break;
                }
                case SourceType.VIDEO:
                {
                    SetupVideoSourceType();
                    break;
                }
                case SourceType.STREAM:
                {
                    // STREAM uses the same material as VIDEO. Its frames arrive later through
                    // OnVideoReceived, which writes into that material.
                    SetMaterialStream(_currentMatStreamVideo);
                    break;
                }
            }
        }

        public void SetupCameraSourceType()
        {
            // The lookup uses the stored _sourceId, not an argument, so _sourceId must already
            // hold the camera id.
            var isGetMediaCamera = _inGamePresenter.GetManager<MediaResourcesManager>()
                .GetCameraById(_sourceId.ToString(), out var component);
            // Without a registered camera of that id there is no material to show.
            if (!isGetMediaCamera)
            {
                return;
            }
            _currentMatStream =  component.matDataCamera;
            SetMaterialStream(_currentMatStream);
        }
        
        public void OnChangedSourceId(string sourceId)
        {
            // Only viewers turn the id into a playable source; the authority starts streams
            // through StartStreamVideoByApi.
            if (_hasStateAuthority) {
                return;
            }
            // The branch follows the stored _sourceType, not the argument, so a type change has to
            // be applied before its matching id arrives.
            var enumTypeSource = Enum.Parse<SourceType>(_sourceType.ToUpper());
            switch (enumTypeSource)
            {
                case SourceType.CAMERA:
                {
                    SetupCameraSourceType();
                    break;
                }
                case SourceType.VIDEO:
                {
                    GetLinkVideoMediaStreamByApi(sourceId.ToString());
                    break;
                }
                case SourceType.STREAM:
                {
                    GetStreamMediaURL(sourceId.ToString());
                    break;
                }
            }
        }
        
        private async void GetLinkVideoMediaStreamByApi(string videoId)
        {
            // Asks for this video's viewer URL in the current room. The HLS address is stored and
            // played at once when present, and a null response leaves the earlier path in place.
            var roomId = _inGamePresenter.GetManager<InGameDataManager>().RoomSettingsController.RoomSettings.RoomID;
            var response = await _inGamePresenter.GetManager<ElrenexApi>().Streaming.GetViewerStreamUrl(roomId.ToString(), videoId);
            if (response != null)
            {
                _currentVideoMediaPath = response.data.hls;
                if (!string.IsNullOrEmpty(_currentVideoMediaPath))
                {
                    OnPlayVideoStream();
                }
                else
                {
                    LogHelper.LogWarning("URL video media stream is null!");
                }
            }
            
        }
       
        public async void GetStreamMediaURL(string streamId)
        {
            // The webRtc payload is read as a JSON object, and its url field becomes the WebRTC
            // source.
            var response = await  _inGamePresenter.GetManager<ElrenexApi>().Streaming.GetStreamMediaUrl(streamId);
            if (response.success == true)
            {
                var jtoken = response.data.webRtc as Newtonsoft.Json.Linq.JObject;
                OnChangedStreamMediaUrl(jtoken["url"].ToString());
            }
        }
        
        public void OnChangedStreamMediaUrl(string url)
        {
            if (!string.IsNullOrWhiteSpace(url))
            {
                OnPlayStreamMediaWebRtc(url);
            }
        }

        private void OnPlayStreamMediaWebRtc(string pathStream)
        {
            // Uses a WebRTCPlayerController on this same object if there is one; each received
            // frame texture comes back through OnVideoReceived.
            if (TryGetComponent<WebRTCPlayerController>(out var v_script))
                v_script.StartStreamURL(pathStream, OnVideoReceived);
        }
        
        private void OnVideoReceived(Texture texture)
        {
            // Writes into the stream material object itself, so every slot that SetMaterialStream
            // filled with it shows the frame.
            _currentMatStreamVideo.SetTexture("_BaseMap", texture);
        }
        
        protected override void OnStartComponent()
        {
            LogHelper.LogWarning($"OnStartComponent {GetType().Name}", this.gameObject);
            // Start and stop both pass the current IsOn to OnIsOnChanged, so that flag alone
            // decides whether the stream starts or the materials are reset.
            OnIsOnChanged(IsOn);
        }

        protected override void OnStopComponent()
        {
            LogHelper.LogWarning($"OnStopComponent {GetType().Name}", this.gameObject);
            OnIsOnChanged(IsOn);
        }

        protected override void OnResetComponentToDefault()
        {
            LogHelper.LogWarning($"OnResetComponentToDefault {GetType().Name}", this.gameObject);
            // Repeats the setup order of SetStreamDataDefault using the kept state. The defaults
            // are not saved again because the visual is unchanged, the player is reused, and the
            // on flag is not re-applied.
            SetupComponentDataDefault(_visual);
            SetupStreamObject();
            OnChangedSourceType(_sourceType);
            OnChangedSourceId(_sourceId);
        }
    }
}
