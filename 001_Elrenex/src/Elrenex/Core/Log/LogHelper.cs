/*
 * Records messages at three levels, writing each to the Unity console and appending it as one JSON
 * line to a per-session file under the persistent data folder. Every public call funnels into the
 * level-taking Log overload. That overload serializes a LogEntry, echoes the raw message to the
 * console, then passes the line to WriteToFile, which rotates the file once it outgrows the size
 * cap.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;

namespace Elrenex.Core.Log
{
    public static class LogHelper
    {
        /// <summary>
        /// Size cap checked before each write; rotation happens only when the existing file is
        /// strictly larger than 102,400 bytes.
        /// </summary>
        private static readonly long MaxFileSizeBytes = 100 * 1024; // 100 KB

        /// <summary>
        /// Fixed once when the class is first used, so every write in a session targets the same
        /// file name; the GUID keeps two sessions started in the same second apart.
        /// </summary>
        private static string logFileName = $"app_log_{DateTime.Now:yyyyMMdd_HHmmss}_{Guid.NewGuid()}.txt";
        private static string logDirectory = "Logs";
        /// <summary>
        /// Recreates the Logs folder on each access if it is missing, so writes keep working after
        /// the folder is removed at run time.
        /// </summary>
        private static string LogFilePath
        {
            get
            {
                string dir = Path.Combine(Application.persistentDataPath, logDirectory);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                var presentFile = Path.Combine(dir, logFileName);
                return presentFile;
            }
        }

        private static readonly string ServerUrl = "PASTE_YOUR_SERVER_URL_HERE";

        /// <summary>
        /// Info-level shortcut; the tag defaults to empty and the argument order differs from the
        /// overload it calls.
        /// </summary>
        public static void Log(object message,
            UnityEngine.Object unityContext = null,
            object additionalContext = null,
            string tag = "")
        {
            Log(LogLevel.Info, tag, message, unityContext, additionalContext);
        }

        public static void LogWarning(object message,
            UnityEngine.Object unityContext = null,
            object additionalContext = null,
            string tag = "")
        {
            Log(LogLevel.Warning, tag, message, unityContext, additionalContext);
        }

        public static void LogError(object message,
            UnityEngine.Object unityContext = null,
            object additionalContext = null,
            string tag = "")
        {
            Log(LogLevel.Error, tag, message, unityContext, additionalContext);
        }

        public static void Log(LogLevel level,
            string tag,
            object message,
            UnityEngine.Object unityContext = null,
            object additionalContext = null)
        {
            // Suppress noisy StageLight VLB logs.
            if (_App.Core.LogHelper.StageLightVlbeLogSilencer.ShouldSuppress(message))
                return;

            // Extra context becomes a JSON string first, so in the file it appears as an escaped
            // string inside the entry rather than as a nested object; null stays null.
            string serializedAdditionalContext = additionalContext != null
                ? JsonConvert.SerializeObject(additionalContext)
                : null;

            string jsonLine = JsonConvert.SerializeObject(
                new LogEntry(level,
                    tag,
                    message?.ToString(),
                    serializedAdditionalContext));

            // The console gets the original message object with unityContext attached;
            // unityContext never reaches the file line.
            switch (level)
            {
                case LogLevel.Warning:
                    Debug.LogWarning(message, unityContext);
                    break;
                case LogLevel.Error:
                    Debug.LogError(message, unityContext);
                    break;
                default:
                    Debug.Log(message, unityContext);
                    break;
            }

            WriteToFile(jsonLine);
        }

        private static void WriteToFile(string jsonLine)
        {
            try
            {
                // The check sees the file as it was before this line, so the write that crosses
                // the cap still lands in the current file: at 102,300 bytes a 200-byte line makes
                // 102,500, and the next call rotates first.
                if (File.Exists(LogFilePath))
                {
                    FileInfo info = new FileInfo(LogFilePath);
                    if (info.Length > MaxFileSizeBytes)
                        RotateLogFile();
                }

                File.AppendAllText(
                    LogFilePath,
                    jsonLine + Environment.NewLine,
                    Encoding.UTF8);
            }
            catch (Exception e)
            {
                // Failures, including a failed move during rotation, go straight to Debug.LogError
                // rather than back through Log, and the line is dropped.
                Debug.LogError("[LogHelper] Failed to write log: " + e.Message);
            }
        }

        /// <summary>
        /// Moves the active file to a freshly named archive; logFileName is unchanged, so the next
        /// append starts a new empty file under the same name.
        /// </summary>
        private static void RotateLogFile()
        {
            string timestamp = $"app_log_{DateTime.Now:yyyyMMdd_HHmmss}_{Guid.NewGuid()}.txt";
            string archivePath = Path.Combine(
                Path.GetDirectoryName(LogFilePath),
                timestamp);

            File.Move(LogFilePath, archivePath);
        }

        // ==============================
        // Optional Remote Sending
        // ==============================

        private static void SendToServer(string jsonLine)
        {
            // Posts the line as a raw UTF-8 JSON body; a failure is only reported as a console
            // warning once the request completes, with no retry.
            UnityWebRequest request =
                new UnityWebRequest(ServerUrl, "POST");

            byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonLine);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");

            var operation = request.SendWebRequest();

            operation.completed += _ =>
            {
                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogWarning("[LogHelper] Failed to send log: " + request.error);
                }
            };
        }
    }

    [System.Serializable]
    public class LogEntry
    {
        public string timestamp;
        public string level;
        public string tag;
        public string message;
        public string context;

        public LogEntry(LogLevel level,
                        string tag,
                        string message,
                        string context = null)
        {
            // UTC in round-trip "o" format, and the level as its upper-cased enum name, e.g.
            // LogLevel.Warning becomes WARNING.
            timestamp = DateTime.UtcNow.ToString("o");
            this.level = level.ToString().ToUpper();
            this.tag = tag;
            this.message = message;
            this.context = context;
        }
    }
}
