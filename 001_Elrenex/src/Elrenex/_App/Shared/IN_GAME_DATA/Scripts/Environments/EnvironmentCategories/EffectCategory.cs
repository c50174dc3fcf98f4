/*
 * Loads a particle effect prefab by its resource version and key, parents it to the main camera,
 * and copies lifetime, speed, size, gravity, start delay, colour and emission rate from the
 * settings data onto its ParticleSystem. Setup subscribes a handler to the download manager's
 * spawn event and then awaits the download, whose returned id is what the handler compares each
 * spawn result against. EnableCategoryAsync plays the effect and DisableCategoryAsync destroys the
 * spawned object and clears the settings. Setup must run before enable or disable for either of
 * them to find an object.
 */
using System.Threading.Tasks;
using Elrenex._App.Features.CLIENT.Render;
using Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments;
using Elrenex.Core.GameState;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Shared.Datas;
using Elrenex.Shared.Utils;
using UnityEngine;
using VContainer;
using Scope = Elrenex.Core.Ioc.Scope;

namespace Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments.EnvironmentCategories
{
    [Injectable(Scope.ROOT)]
    public class EffectCategory : EnvironmentCategory
    {
        [Inject] private ProcessingManagerForDownload _processingManager;
        [Inject] private ProcessingManagerForComponent _processingManagerForComponent;
        public EffectSettingsDaTa _effectSettings;
        public GameObject _particleSystemPrefab;

        public override async Task Setup(TypeEnvironment type, object data = null)
        {
            gameObject.AddComponent<Injector>();
            // Data of any other type leaves _effectSettings null, and Setup then does nothing
            // further.
            _effectSettings = data as EffectSettingsDaTa;

            if (_effectSettings is not null)
            {
                string version = _effectSettings.resource.version;
                string key = _effectSettings.resource.key;


                // The lambda captures the variable, not its value, so goId stays 0 until the
                // awaited download returns, and the match check uses whatever value it holds when
                // the spawn event fires.
                int goId = 0;
                // The handler is attached before the download starts and runs for every spawn
                // result the manager reports; only results matching goId are configured here.
                _processingManager.OnAddressableSpawned += result =>
                {
                    if (result.IsSuccess)
                    {
                        LogHelper.Log($"Effect spawned successfully: {result.GoVisual.name}");

                        if (result.IsSuccessMatch(goId))
                        {
                            // _effectSettings is null once DisableCategoryAsync has run, so a
                            // matching spawn that arrives later is destroyed instead of being
                            // parented to the camera.
                            if (_effectSettings is null)
                            {
                                Destroy(result.GoVisual);
                                return;
                            }
                            // Status is set to Init_PrefabLoadAsync before the visual is placed
                            // and to Done_Success after the particle values are applied, keyed by
                            // the id as text and the resource key.
                            _processingManagerForComponent.UpdateStatus(goId.ToString(), key, WorldObjectStatus.Init_PrefabLoadAsync);
                            SetupVisual(result.GoVisual);
                            LoadDataParticleSystem();
                            _processingManagerForComponent.UpdateStatus(goId.ToString(), key, WorldObjectStatus.Done_Success);
                        }
                    }
                    else
                    {
                        LogHelper.Log("Effect spawned fail or goId not initialized");
                    }
                };
                goId = await _processingManager.DownloadAddressable<GameObject>(version, key);
            }
        }

        /// <summary>
        /// Keeps the spawned object as the effect and renames it to the resource key. It is
        /// parented to Camera.main with worldPositionStays false, so the zero position, zero
        /// rotation and unit scale are relative to the camera and the effect follows it.
        /// </summary>
        private void SetupVisual(GameObject goVisual)
        {
            _particleSystemPrefab = goVisual;
            _particleSystemPrefab.name = _effectSettings.resource.key;
            _particleSystemPrefab.transform.SetParent(Camera.main.transform, false);
            _particleSystemPrefab.transform.localPosition = new Vector3(0, 0, 0);
            _particleSystemPrefab.transform.localScale = new Vector3(1, 1, 1);
            _particleSystemPrefab.transform.localEulerAngles = new Vector3(0, 0, 0);
        }
        /// <summary>
        /// Values are written through the main and emission module structs, which pass assignments
        /// on to the ParticleSystem; the colour string goes through
        /// GlobalHelper.ConvertStringToColor. With no spawned object or no ParticleSystem nothing
        /// changes, but the log line is still written.
        /// </summary>
        private void LoadDataParticleSystem()
        {
            if (_particleSystemPrefab != null)
            {
                var ps = _particleSystemPrefab.GetComponent<ParticleSystem>();
                if (ps != null)
                {
                    var main = ps.main;
                    main.startLifetime = _effectSettings.Lifetime;
                    main.startSpeed = _effectSettings.Speed;
                    main.startSize = _effectSettings.Size;
                    main.gravityModifier = _effectSettings.GravityModifier;
                    main.startDelay = _effectSettings.StartDelay;
                    main.startColor = GlobalHelper.ConvertStringToColor(_effectSettings.Color);
                    var emission = ps.emission;
                    emission.rateOverTime = _effectSettings.EmissionRate;
                }
            }
            LogHelper.Log("Particle system loaded");
        }
        
        /// <summary>
        /// Plays the ParticleSystem on the spawned object, or logs a warning when the object or the
        /// component is missing; the base enable runs in every case.
        /// </summary>
        protected override async Task EnableCategoryAsync()
        {
            if (_particleSystemPrefab != null)
            {
                var ps = _particleSystemPrefab.GetComponent<ParticleSystem>();
                if (ps != null)
                {
                    ps.Play();
                    LogHelper.Log($"[{TypeEnvironment}] Particle system enabled.");
                }
                else
                {
                    LogHelper.LogWarning($"[{TypeEnvironment}] ParticleSystem component not found in EnableCategoryAsync.");
                }
            }
            else
            {
                LogHelper.LogWarning($"[{TypeEnvironment}] ParticleSystemPrefab is null in EnableCategoryAsync.");
            }
            await base.EnableCategoryAsync();
        }

        /// <summary>
        /// Destroys the spawned object instead of stopping it, so a later enable finds no object
        /// until Setup spawns a new one.
        /// </summary>
        protected override async Task DisableCategoryAsync()
        {
            if (_particleSystemPrefab != null)
            {
                Destroy(_particleSystemPrefab);
                LogHelper.Log($"[{TypeEnvironment}] Particle system disabled.");
            }
            else
            {
                LogHelper.LogWarning($"[{TypeEnvironment}] ParticleSystemPrefab is null in DisableCategoryAsync.");
            }
            _effectSettings = null;
            await base.DisableCategoryAsync();
        }
    }
}
