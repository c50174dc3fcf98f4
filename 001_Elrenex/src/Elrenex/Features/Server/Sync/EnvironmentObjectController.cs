/*
 * Drives one environment in a Fusion session. The state authority writes networked state (on/off,
 * hour, skybox key, light intensity), and the OnChangedRender hooks apply it on each peer to the
 * visual root, the directional light, the bloom volume and the render skybox. OnReceivedMessage
 * takes an environment event message, records the open effect names and whether the change came by
 * RPC, then switches IsOn; the IsOn hook on the authority either applies the buffered hour and the
 * open effects or resets the effects to their defaults. Peers without state authority download the
 * skybox materials listed in SkyboxSyncDatas and fade in the current one once its material
 * arrives.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Fusion;
using Elrenex.Core.Download;
using Elrenex.Core.GameState;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Features.Server.Fusion.Spawner;
using Elrenex.Features.Server.Sync.Data;
using Elrenex.Features.Server.Sync.Environment;
using Elrenex.Shared.Datas;
using Elrenex.Shared.VContainer;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using VContainer;

namespace Elrenex.Features.Server.Sync
{
    [Injectable(Scope.IN_GAME)]
    public class EnvironmentObjectController : NetworkBehaviour
    {
        [Inject] private ProcessingManagerForDownload _processingManager;
        [Inject] private ProcessingManagerForComponent _processingManagerForComponent;
        
        [SerializeField] private GameObject _visualEnviroment;
        [SerializeField] private Light _direcctionalLight;
        [SerializeField] private Volume _volumeEnviroment;
        /// <summary>
        /// Re-fetched from the volume profile each time SetEnvironmentNight runs.
        /// </summary>
        private Bloom _bloom;
        /// <summary>
        /// Every peer runs OnEnvironmentStatusChanged when this value changes, but only the state
        /// authority goes on to apply the time and effects.
        /// </summary>
        [Networked, OnChangedRender(nameof(OnEnvironmentStatusChanged))] public NetworkBool IsOn { get; set; }
        /// <summary>
        /// Not marked [Networked], so this value stays local to each peer.
        /// </summary>
        public NetworkBool IsSyncOnServer { get; set; }
        public ServerSpawner ServerSpawner;

        /// <summary>
        /// Effect names to enable. The list is refilled on each message for this environment and
        /// compared against EnvironmentEffectName in RunFilterOpenEffects.
        /// </summary>
        [SerializeField] private List<string> _lstOpenEffects = new List<string>();
        private Dictionary<string, Material> _environmentEffect = new Dictionary<string, Material>();
        /// <summary>
        /// Skybox materials keyed by resource id; TryAdd keeps the first material stored for a key.
        /// </summary>
        public Dictionary<string, Material> skybox = new Dictionary<string, Material>();
        /// <summary>
        /// Filled through AddEnvironmentEffect; ResetDataEnvironment and RunFilterOpenEffects
        /// switch these effects on or off.
        /// </summary>
        public List<EnvironmentEffectControllerBase> _listEnvironmentEffect = new List<EnvironmentEffectControllerBase>();

        /// <summary>
        /// Key into the skybox dictionary. If the material has not loaded yet the hook does
        /// nothing, and AddMaterialSkybox applies it once the material arrives.
        /// </summary>
        [Networked, OnChangedRender(nameof(OnSkyboxChanged))]
        [Capacity(32)]
        private NetworkString<_32> CurrentSkybox { get; set; }
        
        /// <summary>
        /// Hour of day that drives the light rotation, the light intensity and the bloom.
        /// </summary>
        [Networked, OnChangedRender(nameof(OnCurrentTimeChanged))][Capacity(32)]
        private int CurrentTime { get; set; }

        [Networked, OnChangedRender(nameof(OnLightIntensityChanged))]
        private float LightIntensity { get; set; }

        [Networked, OnChangedRender(nameof(OnEnvironmentIdChanged))][Capacity(128)]
        private string CatalogPath { get; set; }
        
        [Networked, OnChangedRender(nameof(OnEnvironmentIdChanged))][Capacity(128)]
        private string CatalogPathAndroid { get; set; }
        
        [Networked]
        [Capacity(32)]
        private NetworkString<_32> EnvironmentName { get; set; }
        
        [Networked] [Capacity(32)] private NetworkString<_32> EnvironmentId { get; set; }
        /// <summary>
        /// Each entry's key names a skybox material that peers without authority download from
        /// CatalogPath.
        /// </summary>
        [Networked] [Capacity(32)] private NetworkArray<SkyboxSyncData> SkyboxSyncDatas { get; }

        /// <summary>
        /// Set by OnReceivedMessage; decides whether UpdateEnvironmentSeting applies _tempTime and
        /// the open effects or resets to defaults.
        /// </summary>
        private bool _isChangeByRPC;
        /// <summary>
        /// Holds the hour from a message until UpdateEnvironmentSeting commits it to CurrentTime.
        /// </summary>
        private int _tempTime;
        private EnvironmentData _environmentObject;
        /// <summary>
        /// On a hit, sets the material black and uses DOTween to fade its colour to white over one
        /// second; only when the fade completes does the material become the render skybox, and the
        /// tint is then reapplied so it lands on the new skybox. A key with no entry is ignored.
        /// </summary>
        private void OnSkyboxChanged()
        {
            if (skybox.TryGetValue(CurrentSkybox.ToString(), out var matSkybox))
            {
                if (Equals(matSkybox, null))
                {
                    LogHelper.LogError("OnSkyboxChanged Material null");
                    return;
                }
                matSkybox.color = Color.black;
                
                matSkybox.DOColor(Color.white, 1f)
                    .OnComplete(() =>
                    {
                        RenderSettings.skybox = matSkybox;
                        OnLightIntensityChanged();
                    });
            }
        }

        public Material _mat;

        private void OnEnvironmentIdChanged()
        {
            if (!string.IsNullOrEmpty(EnvironmentId.ToString()))
            {
            }
        }

        
        /// <summary>
        /// Rotates the light for the hour and derives LightIntensity from it; for example, hour 8
        /// gives 8/12, about 0.67 of maxIntensity.
        /// </summary>
        private void OnCurrentTimeChanged()
        {
            RotateLight(CurrentTime);
            LightIntensity = CalculateLightIntensity(CurrentTime);
        }
        
        private void RotateLight(int hour)
        {
            // At 15 degrees per hour, 24 hours cover 360 degrees. Subtracting 90 puts hour 6 at
            // pitch 0, hour 12 at 90 (light pointing straight down) and hour 0 at -90.
            var angle = hour * 15f;
            angle = angle - 90f;
            _direcctionalLight.transform.rotation = Quaternion.Euler(angle, 0, 0);
            SetEnvironmentNight();
        }
        
        private void OnLightIntensityChanged()
        {
            // Uses the intensity as a grey tint on the current render skybox's _Tint; for example,
            // 0.5 gives (0.5, 0.5, 0.5, 1).
            var num = LightIntensity;
            Color color = new Color(num, num, num, 1f);    
            RenderSettings.skybox.SetColor("_Tint", color);
        }
        
        private void SetEnvironmentNight()
        {
            _volumeEnviroment.profile.TryGet(out _bloom);
            // Bloom is 1 for hours 18 through 24 inclusive and 0 for every other hour, including 0
            // to 17.
            if (CurrentTime >= 18 && CurrentTime <= 24)
            {
                _bloom.intensity.value = 1f;
            }
            else
            {
                _bloom.intensity.value = 0f;
            }
        }

        /// <summary>
        /// Stores the environment data read by UpdateEnvironmentSeting and
        /// HandleOnChangeEnvironment, and publishes its Id as the networked EnvironmentId that
        /// OnReceivedMessage matches against.
        /// </summary>
        public void Setup(EnvironmentData environmentObject, string catalogPath, string catalogPathAndroid)
        {
            _environmentObject = environmentObject;
            EnvironmentId = environmentObject.Id;
        }

        public void AddEnvironmentEffect(EnvironmentEffectControllerBase environmentEffectBase)
        {
            _listEnvironmentEffect.Add(environmentEffectBase);
        }

        /// <summary>
        /// Runs on the state authority when the environment turns on. For a change that did not
        /// come by RPC it resets the effects to their defaults. Otherwise it commits the buffered
        /// hour to CurrentTime, which replicates and fires the time hooks, and enables exactly the
        /// open effects.
        /// </summary>
        private void UpdateEnvironmentSeting()
        {
            EnvironmentEventMessageData environmentEventMessage = new EnvironmentEventMessageData();
            environmentEventMessage.environmentId = _environmentObject.Id;
            if (_isChangeByRPC == false)
            {
                ResetDataEnvironment();
                return;
            }
            CurrentTime = _tempTime;
            RunFilterOpenEffects();
            
        }
        
        public float maxIntensity = 1f; 
        
        /// <summary>
        /// Triangle ramp that peaks at noon: 0 at hour 0, maxIntensity at 12 and 0 again at 24. For
        /// example, hour 18 gives maxIntensity*(6/12), which is half of maxIntensity. Hours above
        /// 24 give negative values.
        /// </summary>
        public float CalculateLightIntensity(float timeOfDay)
        {
            if (timeOfDay <= 12f)
            {
                return maxIntensity * (timeOfDay / 12f);
            }
            else
            {
                return maxIntensity * ((24f - timeOfDay) / 12f);
            }
        }
        
        /// <summary>
        /// Shows or hides the visual root on every peer. Only the state authority, and only when
        /// switching on, applies the time and effects. Spawned also calls this directly.
        /// </summary>
        public void OnEnvironmentStatusChanged()
        {
            _visualEnviroment.SetActive(IsOn);
            if (HasStateAuthority && IsOn)
            {
                
                UpdateEnvironmentSeting();
            }
        }

        /// <summary>
        /// Enables an effect only when it is flagged IsDefault, the environment is on and the
        /// change did not come by RPC; every other effect is disabled, so all effects go off
        /// whenever IsOn is false.
        /// </summary>
        private void ResetDataEnvironment()
        {
            foreach (var environment in _listEnvironmentEffect)
            {
                if (IsOn && environment.IsDefault && _isChangeByRPC == false) environment.SetActive(true);
                else environment.SetActive(false);
            }
        }

        /// <summary>
        /// Context-menu actions; writing IsOn triggers OnEnvironmentStatusChanged through the
        /// networked change callback.
        /// </summary>
        [ContextMenu("TurnOn")]
        public void TurnOn()
        {
            IsOn = true;    
        }
        
        [ContextMenu("TurnOff")]
        public void TurnOff()
        {
            IsOn = false;    
        }

        /// <summary>
        /// Registers this object with EnvironmentEventManager under its network object id and
        /// renames the GameObject after the networked EnvironmentName. A peer without authority
        /// then starts the skybox downloads, while the authority sets the default hour 8. The hooks
        /// are then called by hand so the state present at spawn is applied. OnCurrentTimeChanged
        /// writes LightIntensity before OnLightIntensityChanged reads it.
        /// </summary>
        public override void Spawned()
        {
            InGameLifeTimeScope.Instance.InGamePresenter.GetManager<EnvironmentEventManager>().RegisterEnvironmentObject(Object.Id.ToString(), this);
            name = EnvironmentName.ToString();
            if (HasStateAuthority == false)
            {
                InitDownloadEviroments();   
            }
            else
            {
                CurrentTime = 8;
            }
            
            OnEnvironmentStatusChanged();
            OnEnvironmentIdChanged();
            OnCurrentTimeChanged();
            OnLightIntensityChanged();
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            base.Despawned(runner, hasState);
        }

        private void InitDownloadEviroments()
        {
            CreateRequestDownloadEnvironment();
            
        }

        /// <summary>
        /// For every non-empty key in SkyboxSyncDatas, requests a Material from CatalogPath. Each
        /// completion callback marks the job as processing, stores the material (which applies it
        /// if it is the current skybox), then marks the job as processed. Completions can arrive in
        /// any order.
        /// </summary>
        private async void CreateRequestDownloadEnvironment()
        {
            if (SkyboxSyncDatas.Length > 0)
            {
                for (int i = 0; i < SkyboxSyncDatas.Length; i++)
                {
                    var skyboxSyncData = SkyboxSyncDatas[i];
                    var resourceId = skyboxSyncData.key.ToString();

                    if (!string.IsNullOrEmpty(resourceId))
                    {
                        var folderPath = CatalogPath;

                        _processingManager.DownloadAddressable<Material>(folderPath, resourceId, (material, id) =>
                        {
                            _processingManagerForComponent.UpdateStatus(id, resourceId, WorldObjectStatus.PROCESSING);
                            AddMaterialSkybox(resourceId, material);
                            _processingManagerForComponent.UpdateJobStatus(id, resourceId, WorldObjectStatus.PROCESSED);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the last material received in _mat and adds it under key unless that key already
        /// exists. If key is the current skybox the material is applied at once, which covers a
        /// CurrentSkybox value that replicated before its material finished downloading.
        /// </summary>
        public void AddMaterialSkybox(string key, Material material)
        {
            _mat = material;
            skybox.TryAdd(key, material);
            
            if (string.Equals(CurrentSkybox.ToString(), key))
            {
                OnSkyboxChanged();
            }
        }

        public void SetActive()
        {
        }

        /// <summary>
        /// A message for a different environment switches this one off. A message for this
        /// environment rebuilds the open effect list and switches it on.
        /// </summary>
        public void OnReceivedMessage(EnvironmentEventMessageData messageData)
        {
            if (string.Equals(messageData.environmentId.ToString(), EnvironmentId.ToString()))
            {
                _lstOpenEffects.Clear();

                foreach (var messageDataArrEnvironmentEffectsId in messageData.arrEnvironmentEffectsId)
                {
                    if (!string.IsNullOrEmpty(messageDataArrEnvironmentEffectsId.ToString()))
                    {
                        _lstOpenEffects.Add(messageDataArrEnvironmentEffectsId.ToString());
                    }
                }
                // An RPC change sets the skybox when one is given and buffers the hour. When the
                // environment is already on, setting IsOn to true changes nothing and its hook
                // would not run, so UpdateEnvironmentSeting is called directly.
                if (messageData.changeByRPC)
                {
                    _isChangeByRPC = true;
                    if (!string.IsNullOrEmpty(messageData.environmentSkyboxId.ToString()))
                    {
                        CurrentSkybox = messageData.environmentSkyboxId;
                    }
                    _tempTime = messageData.currentTime;
                    if(IsOn) UpdateEnvironmentSeting();
                    IsOn = true;
                    return;
                }
                // For a change that did not come by RPC, the IsOn hook resets the effects to their
                // defaults when IsOn actually changes.
                _isChangeByRPC = false;
                
                IsOn = true;
                return;
            }
            // When IsOn is already false the assignment below fires no hook, so the effects are
            // reset here; with IsOn false they are all disabled.
            if (IsOn == false) ResetDataEnvironment(); 
            IsOn = false;
            
        }
        
        /// <summary>
        /// Switches on when the id matches the stored environment and off otherwise, writing IsOn
        /// only when the value would change.
        /// </summary>
        private void HandleOnChangeEnvironment(string environmentId)
        {
            if (environmentId.Equals(_environmentObject.Id))
            {
                
                if (IsOn == false)
                {
                    IsOn = true;
                }

                
                return;
            }
            if (environmentId.Equals(_environmentObject.Id) == false)
            {
                
                if (IsOn == true)
                {
                    IsOn = false;
                }
                
            }
        }
        
        private void HandleOnChangeSkyboxSetting(EnvironmentEventMessageData messageData)
        {

        }
        
        private void HandleOnChangeCurrentTime(EnvironmentEventMessageData messageData)
        {

        }

        /// <summary>
        /// Enables each registered effect whose EnvironmentEffectName exactly matches an entry in
        /// _lstOpenEffects and disables the rest; for example, an open list of ["Rain"] enables
        /// only the effect named Rain.
        /// </summary>
        public void RunFilterOpenEffects()
        {
            foreach (var environmentEffectControllerBase in _listEnvironmentEffect)
            {
                if (_lstOpenEffects.Contains(environmentEffectControllerBase.EnvironmentEffectName.ToString()))
                {
                    environmentEffectControllerBase.SetActive(true);
                }
                else
                {
                    environmentEffectControllerBase.SetActive(false);
                }
                
                
            }
        }
    }
}
