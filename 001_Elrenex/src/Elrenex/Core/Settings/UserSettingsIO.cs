using System.IO;
using UnityEngine;

namespace Elrenex.Core.Settings
{
    /// <summary>
    /// Reads and writes one user's settings as JSON files under persistentDataPath/Settings/{userId}.
    /// </summary>
    public static class UserSettingsIO
    {
        private static string GetUserFolder(string userId) =>
            Path.Combine(Application.persistentDataPath, "Settings", userId);

        /// <summary>
        /// True when nothing has been stored yet for this user id.
        /// </summary>
        public static bool CheckNewUserId(string userId)
        {
            return string.IsNullOrEmpty(userId) || !Directory.Exists(GetUserFolder(userId));
        }

        public static void Save(string userId, string name, string json)
        {
            var folder = GetUserFolder(userId);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, name + ".json"), json);
        }

        public static bool TryLoad(string userId, string name, out string json)
        {
            var path = Path.Combine(GetUserFolder(userId), name + ".json");
            json = File.Exists(path) ? File.ReadAllText(path) : null;
            return json != null;
        }
    }
}
