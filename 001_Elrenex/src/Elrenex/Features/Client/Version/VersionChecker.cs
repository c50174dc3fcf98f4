/*
 * Checks whether the client may start by fetching a version JSON from the configured URL, saving
 * it under persistentDataPath, then reading that file back. The parsed config decides the result:
 * maintenance is checked first, then a minimum-version comparison against Application.version. A
 * missing or unparsable file gives FAIL_TO_READ. A failed download leaves any earlier saved file
 * in place, so the check can run against a previously cached config.
 */
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Elrenex.Shared.Config.Network;
using UnityEngine;
using UnityEngine.Networking;
using VContainer;

namespace Elrenex.Features.CLIENT.Version
{
    public class VersionChecker : MonoBehaviour
    {
        [Inject] private ElrenexNetworkConfig _elrenexNetworkConfig;

        public async Task<(VersionCheckerStatus, string)> CheckVersion()
        {

            // Only the last path segment of the URL names the local file; for example, a URL path
            // /cfg/version.json with a query string is saved as version.json.
            string fileName = Path.GetFileName(new System.Uri(_elrenexNetworkConfig.VersionInfoURL).LocalPath);
            string localConfigPath = Path.Combine(Application.persistentDataPath, fileName);

            // 2. Tải config từ server gửi request lấy dữ liệu làm mới luôn
            await DownloadConfig(localConfigPath);

            // 3. Đọc và parse config
            if (!File.Exists(localConfigPath))
            {
                Debug.LogWarning($"[VersionChecker] Config file not found at: {localConfigPath}. Assuming latest version.");
                return (VersionCheckerStatus.FAIL_TO_READ, string.Empty);
            }
            
            // Read and parse errors, such as malformed JSON, land in the catch and fall through to
            // FAIL_TO_READ.
            try
            {
                string jsonData = await File.ReadAllTextAsync(localConfigPath);
                VersionConfig config = JsonConvert.DeserializeObject<VersionConfig>(jsonData);

                if (config == null)
                {
                    Debug.LogError("[VersionChecker] Failed to parse version config.");
                    return (VersionCheckerStatus.FAIL_TO_READ, string.Empty);
                }

                Debug.Log($"[VersionChecker] Config loaded successfully. \n{jsonData}");
                // 4. Kiểm tra Maintenance
                if (config.maintenanceMode)
                {
                    return (VersionCheckerStatus.MAINTENANCE, config.maintenanceMessage);
                }

                // 5. Kiểm tra Version
                if (IsUpdateRequired(Application.version, config.minVersion))
                {
                    return (VersionCheckerStatus.NEED_UPDATE, config.maintenanceMessage);
                }

                Debug.Log("[VersionChecker] Version check passed.");
                return (VersionCheckerStatus.OK, string.Empty);
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"[VersionChecker] Error checking version: {ex.Message}");
            }

            return (VersionCheckerStatus.FAIL_TO_READ, string.Empty);
        }

        private async Task DownloadConfig(string savePath)
        {
            try
            {
                using (UnityWebRequest request = UnityWebRequest.Get(_elrenexNetworkConfig.VersionInfoURL))
                {
                    var operation = request.SendWebRequest();
                    // Polls the request, yielding on each pass, until Unity reports it done. The
                    // using block disposes the request on every exit path.
                    while (!operation.isDone)
                    {
                        await Task.Yield();
                    }

                    // On failure the method returns without touching savePath, and exceptions are
                    // only logged, so CheckVersion always goes on to look for the file.
                    if (request.result != UnityWebRequest.Result.Success)
                    {
                        Debug.LogError($"[VersionChecker] Failed to download config: {request.error}");
                        return;
                    }

                    await File.WriteAllTextAsync(savePath, request.downloadHandler.text);
                    Debug.Log($"[VersionChecker] Config downloaded to: {savePath}");
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError($"[VersionChecker] Exception during download: {e.Message}");
            }
        }

        /// <summary>
        /// Compares with System.Version when both strings parse: current 1.2.9 against minimum
        /// 1.2.10 compares 9 &lt; 10, so an update is required. A null or empty minimum never
        /// requires one.
        /// </summary>
        private bool IsUpdateRequired(string currentVersion, string minVersion)
        {
            if (string.IsNullOrEmpty(minVersion)) return false;
            
            try
            {
                var vCurrent = new System.Version(currentVersion);
                var vMin = new System.Version(minVersion);
                return vCurrent < vMin;
            }
            catch (System.Exception)
            {
                Debug.LogWarning($"[VersionChecker] Could not parse versions: Current='{currentVersion}', Min='{minVersion}'. Falling back to string comparison.");
                return string.Compare(currentVersion, minVersion, System.StringComparison.OrdinalIgnoreCase) < 0;
            }
        }
    }

    /// <summary>
    /// Field names match the JSON keys, and a key missing from the file leaves its field at null or
    /// false.
    /// </summary>
    [System.Serializable]
    public class VersionConfig
    {
        public string minVersion;
        public bool maintenanceMode;
        public string maintenanceMessage;
    }
}
