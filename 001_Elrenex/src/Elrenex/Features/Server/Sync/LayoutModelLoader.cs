/*
 * Downloads a zipped layout package for a session, reads layoutModel.json and catalogs-lock.json
 * from it, registers the listed addressable catalogs, and deserializes the layout into a
 * RoomLayoutData with a fixed set of custom JSON converters. LoadLayoutUrlSync takes the
 * project-file link, and on clients also a stage-light link, from the runner found in the scene
 * and passes them to Load; LoadLayoutFromUrl calls the same Load without a stage-light link. When
 * a stage-light link is given, its text is downloaded and accepted either as runtime data that
 * carries a layout or as a bare layout JSON. It is validated and written into each non-null
 * environment of the parsed room. Last, the parsed environments, entities and spawn points are
 * copied onto the injected shared RoomLayoutData, and OnLoaded is raised with the parsed instance.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StagelightEntitySystemRefactor;
using Elrenex.Core.Addressable;
using Elrenex.Core.Foundation;
using Elrenex.Core.GameState;
using Elrenex.Core.Json.Converter;
using Elrenex.Core.Localization;
using Elrenex.Core.Log;
using Elrenex.Features.Client.StageLight;
using Elrenex.Shared.Datas;
using Elrenex.Shared.Utils;
using UnityEngine;
using VContainer;

namespace Elrenex.Features.Server.Sync
{
    public class LayoutModelLoader : SingletonMonoBehaviour<LayoutModelLoader>
    {
        [Header("LAYOUT_MODEL")]
        [Inject]  private RoomLayoutData _roomLayoutData;

        [Space]
        [Inject]  private MultiProjectAddressableLoader _addressableLoader;
        [Inject]  private ProcessingManagerForDownload _processingManagerForDownload;
        [Inject]  private ProcessingManagerForComponent _processingManagerForComponent;
        [Inject]  private _App.Core._Shared.WORLD_PLAYLIST.Scripts.PlaylistDataStorage _playlistDataStorage;

        /// <summary>
        /// Raised only at the end of a successful Load, with the freshly parsed RoomLayoutData
        /// rather than the injected one; no early return or exception reaches it.
        /// </summary>
        public static event System.Action<RoomLayoutData> OnLoaded;

        /// <summary>
        /// On the state-authority side only the server runner's project link is read, so the
        /// stage-light link stays empty and Load skips the stage-light step. When no matching
        /// runner is found, both links stay empty and Load is still called with them.
        /// </summary>
        public void LoadLayoutUrlSync(bool hasStateAuthority, string sessionName)
        {
            string linkProjectFile = string.Empty;
            string linkLayoutStageLight = string.Empty;
            if (hasStateAuthority)
            {
                // Passing true makes FindObjectOfType also consider inactive objects, so a runner
                // on a disabled GameObject still supplies its link.
                var server = FindObjectOfType<Elrenex.Features.Server.Fusion.Runner.ServerRunner>(true);
                if (server)
                {
                    linkProjectFile = server.LinkProjectFile;
                }
            }
            else
            {
                var client = FindObjectOfType<Elrenex.Features.Client.Runner.ClientRunner>(true);
                if (client)
                {
                    linkProjectFile = client.LinkProjectFile;
                    linkLayoutStageLight = client.LinkLayoutStageLight;
                }
            }

            // 2) ส่งไป load
            Load(linkProjectFile, sessionName, linkLayoutStageLight);
        }

        /// <summary>
        /// Returns null for an empty url, a failed or empty download, text that does not
        /// deserialize, or a payload whose layout fails validation; ApplyStageLightRuntimeData
        /// treats null as no data and leaves the environments unchanged.
        /// </summary>
        private async UniTask<StageLightSystemRuntimeData> LoadLayoutStageLightUrlSync(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                LogHelper.LogWarning("[LayoutModelLoader/STAGE_LIGHT_SYSTEM] LinkLayoutStageLight is empty. Skip STAGE_LIGHT_SYSTEM runtime.");
                return null;
            }

            string runtimeDataUrl = url.Trim();
            LogHelper.LogWarning("[LayoutModelLoader/STAGE_LIGHT_SYSTEM] Download runtime data start. url=" + runtimeDataUrl);

            string downloadedText = await DownloadTextWithFileDownloaderAsync(runtimeDataUrl, "stage light runtime data");
            if (string.IsNullOrWhiteSpace(downloadedText))
            {
                LogHelper.LogWarning("[LayoutModelLoader/STAGE_LIGHT_SYSTEM] Runtime data download failed or empty. Skip STAGE_LIGHT_SYSTEM runtime.");
                return null;
            }

            StageLightSystemRuntimeData runtimeData;
            try
            {
                // A deserialize exception returns null at once, so the bare-layout fallback below
                // is only tried on text that deserializes into this type without throwing.
                runtimeData = JsonConvert.DeserializeObject<StageLightSystemRuntimeData>(downloadedText);
            }
            catch (System.Exception ex)
            {
                LogHelper.LogError($"[LayoutModelLoader/STAGE_LIGHT_SYSTEM] Runtime data parse failed. error={ex}");
                return null;
            }

            // Runtime-data form: the object carries a layout JSON of its own. When it names no
            // layout url, the runtime data url is used as the source id for validation logs and
            // for the payload.
            if (runtimeData != null && runtimeData.TryGetLayoutJson(out string layoutJson, out string layoutUrl))
            {
                if (string.IsNullOrWhiteSpace(layoutUrl))
                {
                    layoutUrl = runtimeDataUrl;
                }

                // A layout found inside runtime data that fails validation ends the method with
                // null; the bare-layout fallback is not tried in that case.
                if (!TryValidateStageLightLayoutJson(layoutJson, layoutUrl))
                {
                    return null;
                }

                // The returned object is the resolved copy rather than the deserialized one. If
                // the copy no longer yields a layout, the validated JSON and url are set on it, so
                // this path always returns data that carries a layout.
                StageLightSystemRuntimeData normalized = runtimeData.CreateResolvedCopy(null);
                if (!normalized.TryGetLayoutJson(out _, out _))
                {
                    normalized.SetLayoutJsonPayload(layoutJson, layoutUrl);
                }

                LogHelper.LogWarning("[LayoutModelLoader/STAGE_LIGHT_SYSTEM] Stage light runtime data load complete. source=" + layoutUrl);
                return normalized;
            }

            // Backward compatibility: STAGE_LIGHT_LAYOUT_URL points directly to the layout json file.
            if (TryValidateStageLightLayoutJson(downloadedText, runtimeDataUrl))
            {
                // Reached when deserialization gave null or the object yielded no layout. The
                // whole downloaded text becomes the layout payload, with the download url as its
                // source.
                var fallback = new StageLightSystemRuntimeData();
                fallback.SetLayoutJsonPayload(downloadedText, runtimeDataUrl);
                LogHelper.LogWarning("[LayoutModelLoader/STAGE_LIGHT_SYSTEM] Stage light direct layout load complete. source=" + runtimeDataUrl);
                return fallback;
            }

            LogHelper.LogWarning("[LayoutModelLoader/STAGE_LIGHT_SYSTEM] Runtime data has no resolved stage light layout. Skip STAGE_LIGHT_SYSTEM runtime.");
            return null;
        }

        public void LoadLayoutFromUrl(string url, string sessionName)
        {
            Load(url, sessionName);
        }

        /// <summary>
        /// The order is: free old assets, download and extract the zip for the world id, read both
        /// JSON files, register catalogs, deserialize, optionally apply stage-light data, copy onto
        /// the shared data, raise OnLoaded. Every exception is caught below, so none escapes this
        /// async void method.
        /// </summary>
        private async void Load(string url, string sessionName, string stageLightMetadataUrl = "")
        {
            try
            {
                // Unused assets are unloaded and a collection forced before the new package is
                // downloaded.
                await CleanOldResources();

                LogHelper.LogWarning("[LayoutModelLoader] Loaded layout from : " + url);
                // The world id is derived from the session name by GlobalHelper and passed to the
                // zip download.
                var worldId = GlobalHelper.GetWorldId(sessionName);
                await GlobalHelper.DownloadLayoutModelZip(url, worldId);

                // Both files are read by name from the extracted package; a null or empty result
                // counts as unreadable.
                var jsonLayout = await GlobalHelper.ReadJsonAfterExtractAsync("layoutModel.json");
                var jsonCatalogLock =
                    await GlobalHelper.ReadJsonAfterExtractAsync("catalogs-lock.json");
                var isCanReadLayoutModelFile = !string.IsNullOrEmpty(jsonLayout);
                var isCanReadCatalogLockFile = !string.IsNullOrEmpty(jsonCatalogLock);

                // Both reads are checked before returning, so when both files are missing both
                // errors appear in the log.
                if (!isCanReadLayoutModelFile)
                    LogHelper.LogError("[LayoutModelLoader] Failed to read layoutModel.json !!! ");

                if (!isCanReadCatalogLockFile)
                    LogHelper.LogError("[LayoutModelLoader] Failed to read catalogs-lock.json !!! ");


                // Returning here leaves the shared layout data and catalogs as they were and
                // raises no OnLoaded.
                if (!isCanReadLayoutModelFile || !isCanReadCatalogLockFile)
                    return;

                LogHelper.LogWarning("[LayoutModelLoader] Loaded layoutModel.json \n" + jsonLayout);
                LogHelper.LogWarning("[LayoutModelLoader] Loaded catalogLock.json \n" + jsonCatalogLock);

                // Catalogs are registered before deserializing and before OnLoaded, so OnLoaded
                // listeners loading addressables already see the new aliases. An exception while
                // parsing the lock file goes to the catch below after the old catalogs were
                // already cleared.
                RegisterCatalogs(jsonCatalogLock);
                JsonConverter[] converters =
                {
                    new Vector3Converter(),
                    new ColorConverter(),
                    new EffectSettingsJsonConverter(),
                    new ModeJsonConverter(),
                    new Vector2JsonConverter(),
                    new Vector3JsonConverter(),
                    new Vector4JsonConverter(),
                    new QuaternionJsonConverter(),
                    new ColorJsonConverter(),
                    new InboundMessageHandlerJsonConverter(),
                    new OutboundMessageHandlerJsonConverter(),
                    new OutboundMessageJsonConverter()
                };
                // The non-generic overload is used with the converter array; the as cast gives
                // null rather than throwing when the result is not a RoomLayoutData.
                var roomData =
                    JsonConvert.DeserializeObject(jsonLayout, typeof(RoomLayoutData), converters) as RoomLayoutData;
                if (roomData == null)
                {
                    LogHelper.LogError("[LayoutModelLoader] Failed to parse layoutModel.json into RoomLayoutData.");
                    return;
                }

                LogLayoutEntitySummary(roomData);

                Debug.LogWarning($"[LayoutModelLoader] stageLightMetadataUrl: {stageLightMetadataUrl}");
                if (!string.IsNullOrWhiteSpace(stageLightMetadataUrl))
                {
                    // Runs only when a stage-light link was passed, which in the shown code
                    // happens only on the client path of LoadLayoutUrlSync; a null result is still
                    // handed on.
                    var stageLightSystemRuntimeData = await LoadLayoutStageLightUrlSync(stageLightMetadataUrl);
                    ApplyStageLightRuntimeData(roomData, stageLightSystemRuntimeData);
                }

                // Only these three members are copied; any other member of the injected instance
                // keeps its previous value.
                _roomLayoutData.Environments = roomData.Environments;
                _roomLayoutData.Entities = roomData.Entities;
                _roomLayoutData.Spawnpoints = roomData.Spawnpoints;

                OnLoaded?.Invoke(roomData);
            }
            catch (System.Exception ex)
            {
                // Because OnLoaded is raised inside the try, an exception thrown by a handler is
                // also logged here, after the shared data has already been updated.
                LogHelper.LogError($"[LayoutModelLoader] Failed to load jSON from URL = {url} Cause \n: {ex}");
            }
        }

        /// <summary>
        /// A null Entities list is reported once and the per-index scan is skipped; otherwise each
        /// null slot gets its own error, e.g. for [a, b, null] only index 2 is reported.
        /// </summary>
        private static void LogLayoutEntitySummary(RoomLayoutData roomData)
        {
            var rootEntityCount = roomData.Entities != null ? roomData.Entities.Count : -1;
            var environmentCount = roomData.Environments != null ? roomData.Environments.Count : -1;
            var environmentEntityCount = 0;
            if (roomData.Environments != null)
            {
                for (var i = 0; i < roomData.Environments.Count; i++)
                {
                    environmentEntityCount += roomData.Environments[i]?.Entities?.Count ?? 0;
                }
            }

            if (roomData.Entities == null)
            {
                LogHelper.LogError("[EntitiesRootLoad] roomData.Entities is null. Root entities will not spawn.");
                return;
            }

            for (var i = 0; i < roomData.Entities.Count; i++)
            {
                if (roomData.Entities[i] == null)
                {
                    LogHelper.LogError($"[EntitiesRootLoad] Root entity index={i} is null.");
                }
            }
        }

        /// <summary>
        /// The asset unload is awaited through UniTask; the garbage collection after it runs
        /// synchronously on the calling thread.
        /// </summary>
        private async UniTask CleanOldResources()
        {
            await Resources.UnloadUnusedAssets().ToUniTask();
            System.GC.Collect();
        }

        /// <summary>
        /// Exceptions raised while reading the music player are logged as warnings and not passed
        /// on.
        /// </summary>
        private void ReleaseAudioResources()
        {
            try
            {
                if (_playlistDataStorage != null)
                {
                    var player = _playlistDataStorage.MusicPlayer;

                    LogHelper.LogWarning("[LayoutModelLoader] Released music player and downloaders before layout reload.");
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.LogWarning("[LayoutModelLoader] ReleaseAudioResources warning: " + ex.Message);
            }
        }

        /// <summary>
        /// Both processing managers and all registered catalogs are cleared before the lock JSON is
        /// parsed. Each entry then registers its windows url under the entry key as alias, so a
        /// later alias with the same key depends on RegisterCatalogAlias for its outcome.
        /// </summary>
        private void RegisterCatalogs(string jsonCatalogLock)
        {
            _processingManagerForDownload.ClearAll();
            _processingManagerForComponent.ClearAll();
            _addressableLoader.UnloadAllCatalogs();

            var dict = JsonConvert.DeserializeObject<CatalogUrls>(jsonCatalogLock);

            foreach (var keyValuePair in dict)
            {
                var alias = keyValuePair.Key;
                var catalogData = keyValuePair.Value;

                _addressableLoader.RegisterCatalogAlias(catalogData.windows, alias);
            }
        }

        /// <summary>
        /// Never throws: returns null for an empty url, null or zero-length bytes, text that
        /// decodes to whitespace, or any exception. Otherwise the bytes are decoded as UTF-8 and
        /// returned.
        /// </summary>
        private async UniTask<string> DownloadTextWithFileDownloaderAsync(string url, string label)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                LogHelper.LogWarning("[LayoutModelLoader/STAGE_LIGHT_SYSTEM] Download " + label + " skipped because url is empty.");
                return null;
            }

            try
            {
                var downloader = new FileDownloader();
                byte[] bytes = await downloader.DownloadAsync(url);

                if (bytes == null || bytes.Length <= 0)
                {
                    LogHelper.LogWarning("[LayoutModelLoader/STAGE_LIGHT_SYSTEM] Download " + label + " failed or empty. url=" + url);
                    return null;
                }

                var downloadedText = System.Text.Encoding.UTF8.GetString(bytes);
                if (string.IsNullOrWhiteSpace(downloadedText))
                {
                    LogHelper.LogWarning($"[LayoutModelLoader/STAGE_LIGHT_SYSTEM] Downloaded json empty. label={label} bytes={bytes.Length} url={url}");
                    return null;
                }

                LogHelper.LogWarning(
                    "[LayoutModelLoader/STAGE_LIGHT_SYSTEM] Download " + label + " success. " +
                    $"bytes={bytes.Length} url={url}");

                return downloadedText;
            }
            catch (System.Exception ex)
            {
                LogHelper.LogError(
                    "[LayoutModelLoader/STAGE_LIGHT_SYSTEM] Download " + label + " exception. " +
                    $"url={url} error={ex}");
                return null;
            }
        }

        /// <summary>
        /// Validates by parsing with TryParseLayout; the parsed data is used only for the log
        /// summary and then dropped. Groups and lights are counted as distinct string ids. Each
        /// spawn item adds at least one beam, e.g. items with beamCount 0 and 3 give beams=4.
        /// </summary>
        private bool TryValidateStageLightLayoutJson(string layoutJson, string sourceId)
        {
            var spawnItems = new List<BuilderGroupLightSpawnItem>(256);
            if (!BuilderGroupLightJsonModel.TryParseLayout(
                    layoutJson,
                    spawnItems,
                    out StageLightLayoutData stageLightData,
                    out int layoutHash))
            {
                LogHelper.LogWarning(
                    "[LayoutModelLoader/STAGE_LIGHT_SYSTEM] Parse StageLightLayoutData failed. " +
                    "source=" + sourceId);
                return false;
            }

            var groupIds = new HashSet<string>();
            var lightIds = new HashSet<string>();
            int beamCount = 0;
            for (int i = 0; i < spawnItems.Count; i++)
            {
                BuilderGroupLightSpawnItem item = spawnItems[i];
                groupIds.Add(item.groupId.ToString());
                lightIds.Add(item.lightId.ToString());
                beamCount += System.Math.Max(1, item.beamCount);
            }

            LogHelper.LogWarning(
                "[LayoutModelLoader/STAGE_LIGHT_SYSTEM] Parse StageLightLayoutData success. " +
                $"source={sourceId} " +
                $"layers={stageLightData?.layers?.Count ?? 0} " +
                $"groups={groupIds.Count} " +
                $"lights={lightIds.Count} " +
                $"spawnItems={spawnItems.Count} " +
                $"beams={beamCount} " +
                $"hash={layoutHash}");

            return true;
        }

        /// <summary>
        /// Needs at least one environment, runtime data for which HasAnyData is true, and a
        /// resolvable layout JSON; otherwise it logs and changes nothing.
        /// </summary>
        private void ApplyStageLightRuntimeData(RoomLayoutData roomData, StageLightSystemRuntimeData runtimeData)
        {
            if (roomData?.Environments == null || roomData.Environments.Count <= 0)
            {
                LogHelper.LogWarning("[LayoutModelLoader/STAGE_LIGHT_SYSTEM] RoomLayoutData has no environments. Stage light data not applied.");
                return;
            }

            if (!StageLightSystemRuntimeData.HasAnyData(runtimeData))
            {
                LogHelper.LogWarning("[LayoutModelLoader/STAGE_LIGHT_SYSTEM] Stage light runtime data unavailable. Existing environment stage light data left unchanged.");
                return;
            }

            if (!runtimeData.TryGetLayoutJson(out string resolvedLayoutJson, out string resolvedLayoutUrl))
            {
                LogHelper.LogWarning("[LayoutModelLoader/STAGE_LIGHT_SYSTEM] Runtime data has no resolved layout json. Stage light data not applied.");
                return;
            }

            int appliedCount = 0;
            for (int i = 0; i < roomData.Environments.Count; i++)
            {
                var environment = roomData.Environments[i];
                if (environment == null)
                    continue;

                // Each non-null environment keeps its own runtime data object, or gets a new one,
                // receives the same layout payload, and then has Merge called with the loaded
                // data. The payload is set before Merge, so Merge runs on an object that already
                // holds the layout. Null environments are skipped and not counted.
                StageLightSystemRuntimeData current = environment.stageLightSystemRuntimeData ?? new StageLightSystemRuntimeData();
                current.SetLayoutJsonPayload(resolvedLayoutJson, resolvedLayoutUrl);
                current.Merge(runtimeData);
                environment.stageLightSystemRuntimeData = current;
                appliedCount++;
            }

            LogHelper.LogWarning(
                "[LayoutModelLoader/STAGE_LIGHT_SYSTEM] Applied stage light layout runtime data to environments. " +
                $"count={appliedCount} source={resolvedLayoutUrl}");
        }
    }
}
