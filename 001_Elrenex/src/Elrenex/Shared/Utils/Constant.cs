using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Elrenex.Shared.Utils
{
    /// <summary>
    /// App-wide constants and the small flags kept in PlayerPrefs: device id, device-code login id,
    /// auto-login and intro flags.
    /// </summary>
    public static class Constant
    {
        private const string DeviceIdKey = "DeviceId";
        private const string DeviceByCodeIdKey = "DeviceByCodeId";
        private const string AutoLoginKey = "IsAutoLogin";
        private const string ActivePlayIntroKey = "ActivePlayIntro";

        /// <summary>Layout component types whose object needs one combined mesh (collision and mesh effect read it).</summary>
        public static List<string> ListComponentNeedCombineMesh = new List<string>
        {
            "Elrenex.Core.Component.Collision, Elrenex.Core",
            "Elrenex.Core.Component.MeshEffect, Elrenex.Core"
        };

        /// <summary>Where the extracted world package is read from on the server.</summary>
        public static string ASSET_PATH_SERVER = Path.Combine(Application.persistentDataPath, "WorldData");

        /// <summary>Where the extracted world package is read from on the client; set when a package is extracted.</summary>
        public static string ASSET_PATH_CLIENT = Path.Combine(Application.persistentDataPath, "WorldData");

        public static string LocalizationDirectory => Path.Combine(Application.streamingAssetsPath, "Localization");

        public static string GetDeviceId() => PlayerPrefs.GetString(DeviceIdKey, string.Empty);

        public static void SetDeviceId(string deviceId) => PlayerPrefs.SetString(DeviceIdKey, deviceId ?? string.Empty);

        public static string GetDeviceByCodeId() => PlayerPrefs.GetString(DeviceByCodeIdKey, string.Empty);

        public static void SetDeviceByCodeId(string deviceId) => PlayerPrefs.SetString(DeviceByCodeIdKey, deviceId ?? string.Empty);

        public static bool GetAutoLoginStatus() => PlayerPrefs.GetInt(AutoLoginKey, 0) == 1;

        public static void SetIsAutoLogin(bool isAutoLogin) => PlayerPrefs.SetInt(AutoLoginKey, isAutoLogin ? 1 : 0);

        /// <summary>The intro plays until it is turned off (after logout it is skipped).</summary>
        public static bool GetActivePlayIntro() => PlayerPrefs.GetInt(ActivePlayIntroKey, 1) == 1;

        public static void SetActivePlayIntro(bool active) => PlayerPrefs.SetInt(ActivePlayIntroKey, active ? 1 : 0);
    }
}
