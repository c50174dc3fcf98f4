using System;
using System.IO;
using Fusion;
using Elrenex.Core.Ioc;
using Elrenex.Core.GameState;
using Elrenex.Core.Log;
using Elrenex.Shared.Config;
using VContainer;
using Newtonsoft.Json;
using Elrenex.Features.Server.Sync.ChildComponent.Event;
using Elrenex.Features.Sync.Event;
using Elrenex.Shared;
using Elrenex.Shared.Datas;
using Elrenex.Shared.Manager;
using Elrenex.Shared.Media;
using Elrenex.Shared.Utils;
using Elrenex.Shared.VContainer;


using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using Constant = Elrenex.Shared.Utils.Constant;

#if UNITY_EDITOR

#endif

namespace Elrenex.Features.Server.Sync
{
    [Injectable(Scope.IN_GAME)]
    public class RoomSettingsController : NetworkBehaviour
    {
        [Inject] private ProcessingManagerForDownload _processingManagerForDownload;
        [Networked][Capacity(128)] public RoomSettingsData RoomSettings { get; set; }


        private bool _isWaited;
#if UNITY_EDITOR
        [Header("[---Settings Scene Project---]")] [SerializeField]
        private bool IsSkipCheckPasswordInBuildingMode = true;

        [SerializeField] private bool _loadInArbitrarily = false;

        [TextArea(3, 10)] [SerializeField] private string _cachedDataRoomForBranch = String.Empty;
#endif




        public System.Action<string> OnUnZipCompleted;

        public override void Spawned()
        {
            base.Spawned();
            InGameLifeTimeScope.Instance.InGamePresenter.GetManager<InGameDataManager>().RoomSettingsController = this;
            if (!HasStateAuthority)
            {
                InitDownloadWorldTemplate();
            }
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            LogHelper.Log("[MusicsManager] Despawned" + RoomSettings.RoomID);
            base.Despawned(runner, hasState);
        }


        private void InitDownloadWorldTemplate()
        {
            if (!string.IsNullOrEmpty(RoomSettings.PathFileProject.ToString()))
            {
                var initDownloadWorldTemplate = "DownloadWorldTemplate";
                GameObject downloadWorldTemplateGO = new GameObject();
                downloadWorldTemplateGO.name = initDownloadWorldTemplate;
                downloadWorldTemplateGO.transform.SetParent(transform);

                var localPath = string.Empty;
                var extractPath = string.Empty;
                var name = RoomSettings.RoomID.ToString();

                localPath = Path.Combine(Application.persistentDataPath, "Downloads", $"{name}.zip");

                extractPath = Path.Combine(Application.persistentDataPath, "Downloads", $"{name}");
                GlobalHelper.DeleteFileOrDirectory(localPath);

                GlobalHelper.DeleteFileOrDirectory(extractPath);
                Constant.ASSET_PATH_CLIENT = extractPath;
            }
        }

        private void UnZip(string localPath, string extractPath)
        {
            GlobalHelper.UnZip(localPath, extractPath);
            OnUnZipCompleted?.Invoke(extractPath);
        }
#if UNITY_EDITOR
        [MenuItem("GameTools/Delete cached data &d")]
        private static void DeleteCachedData()
        {
            GlobalHelper.DeleteFileOrDirectory(Path.Combine(Application.persistentDataPath, "UnityUJCache"));
        }
#endif
    }
}
