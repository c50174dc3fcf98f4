/*
 * Turns a world id into two download URLs. It fetches the world's details from the API, records
 * the owner id, and asks the resources service for the URL of the world's template key and
 * version. For stage worlds it also fetches the URL of the stage layout template. On any failure
 * it returns a pair of empty strings, after showing an alert screen that faces the camera. The
 * alert resets ClientSceneLoader.IsLoading either when OK is clicked or when it is hidden 10
 * seconds later.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Elrenex.Shared.Config.Network;
using Elrenex.Shared.Datas;
using TORREBEX.UI;
using TORREBEX.UI.Management;
using RENLELOR.Features.Screens;
using Elrenex.Core.SceneLoader;
using Cysharp.Threading.Tasks;
using Elrenex.Core.ElrenexApiSdk;
using UnityEngine;
using VContainer;

namespace Elrenex.Service.Worlds
{
    public class VrWorldApiHelper : MonoBehaviour
    {
        [Inject] private ElrenexNetworkConfig _elrenexNetworkConfig;
        [Inject] private ElrenexApi            _elrenexApi;

        [SerializeField] private ScreenManager _screenManager;

        /// <summary>
        /// Set as a side effect of a successful GetWorldDataURL; a failed lookup leaves whatever
        /// value it held before.
        /// </summary>
        public string OwnerId;

        /// <summary>
        /// Get WorldData url from world id
        /// </summary>
        /// <returns> Current world data url and the Stage Light Layout orchestrator url  </returns>
        public async UniTask<ValueTuple<string,string>> GetWorldDataURL(string worldId, bool isServer =false)
        {
            // Exceptions from the request, the deserialization or either resource lookup all land
            // in the catch, which shows a generic dialog and falls through to the empty pair.
            try
            {
                var endpoint = string.Empty;
                // In server mode the default X-Unity token from config is set on the shared
                // request object first, and the path becomes "/vr/public/world/{id}" instead of
                // "/vr/world/{id}".
                if (isServer)
                {
                    _elrenexApi.ApiRequest.SetXUnityToken(_elrenexNetworkConfig.ApiHelperConfig.Default_X_unity_token);
                    endpoint = "/public";
                }

                string worldDetailRespond = await _elrenexApi.ApiRequest.GetAsync($"/vr{endpoint}/world/{worldId}");
                ApiResponse<WorldData> result = JsonConvert.DeserializeObject<ApiResponse<WorldData>>(worldDetailRespond);
                // The status comparison is ordinal and case-sensitive, so "Success" counts as
                // failure; a null Status throws here and is handled by the catch.
                if (result != null && result.Status.Equals("success"))
                {
                    string worldDataUrl       = string.Empty;
                    string stageLightLayoutUrl = string.Empty;
                    var worldData        = result.Data;
                    OwnerId = worldData.OwnerId;
                    // An empty TemplateKey is only logged: the stage lookup still runs and the
                    // success pair is returned with an empty first URL.
                    if (!string.IsNullOrEmpty(worldData.TemplateKey))
                    {
                        var dataUrl = await _elrenexApi.ApiResourcesService.GetResourceUrl(worldData.TemplateKey, worldData.TemplateVersion);
                        worldDataUrl = dataUrl.Url;
                    }
                    else
                    {
                        Debug.LogError($"[VrWorldApiHelper] TemplateKey is empty");
                    }

                    StageLightData stageLight = worldData.Metadata?.StageLightData;
                    // The layout is fetched only when metadata and stage data exist, IsStageWorld
                    // is true and StageTemplate is non-empty; an empty string is passed as the
                    // version.
                    if (stageLight is {IsStageWorld: true} && !string.IsNullOrEmpty(stageLight.StageTemplate))
                    {
                        var layoutUrl = await _elrenexApi.ApiResourcesService.GetResourceUrl(stageLight.StageTemplate, "");
                        stageLightLayoutUrl = layoutUrl.Url;
                    }

                     return new ValueTuple<string, string>(worldDataUrl, stageLightLayoutUrl);
                }

                // A dialog is shown only when Error is a JSON object with a non-empty "message";
                // any other error shape is only logged below.
                if (result?.Error != null)
                {
                    string message = null;

                    if (result.Error is JObject jObject)
                    {
                        message = jObject["message"]?.ToString();
                    }

                    if (!string.IsNullOrEmpty(message))
                    {
                        await ShowDialogError("ERROR", message);
                    }
                }

                Debug.LogError("[VrWorldApiHelper] Get world failed with respond: " + worldDetailRespond);
            }
            catch (Exception e)
            {
                await ShowDialogError("ERROR","Unable to send join request. The world may no longer exist or a system error occurred");
                Debug.LogError(e);
            }

            return new ValueTuple<string, string>(string.Empty, string.Empty);
        }
        
        /// <summary>
        /// Returns as soon as the alert is shown, not when it is dismissed; the nested timer runs
        /// on independently.
        /// </summary>
        private async Task<AlertDialogScreen> ShowDialogError(string title, string message)
        {
            bool isClicked  = false;
            var  dataConfig = new AlertDialogScreenConfig
            {
                Type          = AlertType.Error, 
                Message       = message, 
                CustomTitle   = title, 
                OnClickOkButton = () =>
                {
                    // Marking the click stops the timer below from hiding the screen a second
                    // time.
                    ClientSceneLoader.IsLoading = false;
                    isClicked                   = true;
                }
            };

            // The uniform 0.0008 scale shrinks the screen for world space; a 1000-unit-wide layout
            // ends up 0.8 units wide.
            var screenData = new ScreenConfig().GetBuilder().WithData(dataConfig)
                                               .WithScale(Vector3.one * 0.0008f).Build();
            var  alertScreen = await _screenManager.Show<AlertDialogScreen>(false, screenData);
            _screenManager.DisplayUIFacingCamera(alertScreen.gameObject, 1);
            // Fire-and-forget, so ShowDialogError does not wait for the 10-second delay.
            ReloadDialogScreen().Forget();
            
            return alertScreen;

            async UniTask ReloadDialogScreen()
            {
                await UniTask.Delay(TimeSpan.FromSeconds(10));
                // Only when OK was never pressed is the alert hidden and the loading flag cleared,
                // so a closed dialog cannot leave loading stuck on.
                if (!isClicked)
                {
                    await _screenManager.Hide<AlertDialogScreen>();
                    ClientSceneLoader.IsLoading = false;
                }
            }
        }


    }
}
